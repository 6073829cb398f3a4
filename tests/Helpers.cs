using System;
using System.Diagnostics;
using System.IO;
using MySqlConnector;

namespace SqlUpdate.Tests
{
  /// <summary>
  /// The MariaDB databases named by App.config, working folders with an empty SourceSafe
  /// database, and runs of the built program in them.
  /// </summary>
  static class Helpers
  {
    public const string Dev = "sqlupdate_dev", Prod = "sqlupdate_prod";

    static Helpers()
    {
      Exec(null, "CREATE DATABASE IF NOT EXISTS " + Dev + "; CREATE DATABASE IF NOT EXISTS " + Prod);
    }

    public static string NewName()
    {
      return "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
    }

    public static MySqlConnection Connect(string db)
    {
      MySqlConnection c = new MySqlConnection("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=" + Environment.UserName + (db == null ? "" : ";Database=" + db));
      c.Open();
      return c;
    }

    public static void Exec(string db, string sql)
    {
      using (MySqlConnection c = Connect(db))
        new MySqlCommand(sql, c).ExecuteNonQuery();
    }

    /// <summary>The procedure's body on that database, or null when it has none.</summary>
    public static string Body(string db, string proc)
    {
      using (MySqlConnection c = Connect(db))
      {
        MySqlCommand cmd = new MySqlCommand("SELECT ROUTINE_DEFINITION FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA=@db AND ROUTINE_NAME=@name", c);
        cmd.Parameters.AddWithValue("@db", db);
        cmd.Parameters.AddWithValue("@name", proc);
        return (string)cmd.ExecuteScalar();
      }
    }

    public static string NewWorkFolder()
    {
      string dir = Path.Combine(Path.GetTempPath(), NewName());
      foreach (string folder in new[] { "Tables", "StoredProcedures", "Views", "RulesDefaultsFncts" })
        Directory.CreateDirectory(Path.Combine(dir, "vss", "SqlScripts", folder));
      File.WriteAllText(Path.Combine(dir, "vss", "srcsafe.ini"), "");
      return dir;
    }

    /// <summary>
    /// Runs the program with stubs/ on PATH. Its output is read to the end, so the osql it starts
    /// has finished too.
    /// </summary>
    public static string Run(string dir, string input, params string[] args)
    {
      string stubs = AppContext.BaseDirectory;
      while (!File.Exists(Path.Combine(stubs, "stubs", "osql")))
        stubs = Path.GetDirectoryName(stubs);
      ProcessStartInfo psi = new ProcessStartInfo("dotnet");
      psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SqlUpdate.dll"));
      foreach (string a in args)
        psi.ArgumentList.Add(a);
      psi.WorkingDirectory = dir;
      psi.RedirectStandardInput = true;
      psi.RedirectStandardOutput = true;
      psi.Environment["PATH"] = Path.Combine(stubs, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
      using (Process p = Process.Start(psi))
      {
        p.StandardInput.Write(input);
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
      }
    }

    public static string Log(string dir)
    {
      return File.ReadAllText(Path.Combine(dir, "SqlUpdate.log"));
    }

    /// <summary>The versions that the SourceSafe folder keeps of a stored procedure.</summary>
    public static string[] Versions(string dir, string proc)
    {
      return Directory.GetFiles(Path.Combine(dir, "vss", "SqlScripts", "StoredProcedures"), "dbo." + proc + ".PRC;?");
    }
  }
}
