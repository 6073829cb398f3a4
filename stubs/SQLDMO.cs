// Stand-in for SQL Server's SQL-DMO COM library (namespace SQLDMO), which does not exist here:
// only what DBScript calls, reading the objects of a MariaDB server through MySqlConnector.
using System;
using System.Collections.Generic;
using System.IO;
using MySqlConnector;

namespace SQLDMO
{
  [Flags]
  public enum SQLDMO_SCRIPT_TYPE
  {
    SQLDMOScript_Drops = 1,
    SQLDMOScript_PrimaryObject = 4
  }

  public enum SQLDMO_SCRIPT2_TYPE
  {
    SQLDMOScript2_AnsiFile = 8
  }

  public class SQLServerClass
  {
    private MySqlConnection connection;

    /// <summary>Logs in as the operating-system user, with no password.</summary>
    public bool LoginSecure { get; set; }

    /// <summary>
    /// "localhost" goes through the server's local socket, any other name over TCP.
    /// </summary>
    public void Connect(string server, string login, string password)
    {
      MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder();
      if (server.ToLower() == "localhost")
      {
        csb.Server = "/run/mysqld/mysqld.sock";
        csb.ConnectionProtocol = MySqlConnectionProtocol.UnixSocket;
      }
      else
        csb.Server = server;
      csb.UserID = LoginSecure ? Environment.UserName : login;
      csb.Password = LoginSecure ? "" : password;
      connection = new MySqlConnection(csb.ConnectionString);
      connection.Open();
    }

    public void DisConnect()
    {
      connection.Close();
    }

    public List<Database> Databases
    {
      get
      {
        return Query("SHOW DATABASES", null, 0).ConvertAll(name => new Database(this, name));
      }
    }

    /// <summary>
    /// Column <paramref name="column"/> of every row; @db takes <paramref name="db"/>. A
    /// non-null database is made the current one first.
    /// </summary>
    internal List<string> Query(string sql, string db, int column)
    {
      if (db != null)
        connection.ChangeDatabase(db);
      List<string> values = new List<string>();
      using (MySqlCommand cmd = new MySqlCommand(sql, connection))
      {
        cmd.Parameters.AddWithValue("@db", db);
        using (MySqlDataReader r = cmd.ExecuteReader())
          while (r.Read())
            values.Add(r.GetString(column));
      }
      return values;
    }
  }

  public class Database
  {
    private SQLServerClass server;

    internal Database(SQLServerClass s, string name)
    {
      server = s;
      Name = name;
    }

    public string Name { get; private set; }

    public List<Table> Tables
    {
      get
      {
        return Query("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA=@db AND TABLE_TYPE='BASE TABLE'", 0).ConvertAll(name => new Table(this, name));
      }
    }

    public List<StoredProcedure> StoredProcedures
    {
      get
      {
        return Query("SELECT ROUTINE_NAME FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA=@db AND ROUTINE_TYPE='PROCEDURE'", 0).ConvertAll(name => new StoredProcedure(this, name));
      }
    }

    public List<View> Views
    {
      get
      {
        return Query("SELECT TABLE_NAME FROM information_schema.VIEWS WHERE TABLE_SCHEMA=@db", 0).ConvertAll(name => new View(this, name));
      }
    }

    internal List<string> Query(string sql, int column)
    {
      return server.Query(sql, Name, column);
    }
  }

  /// <summary>
  /// An object of a database, scripted by the server's own SHOW CREATE.
  /// </summary>
  public abstract class DBObject
  {
    private Database db;
    private string keyword;
    private int createColumn;

    internal DBObject(Database d, string name, string kw, int column)
    {
      db = d;
      Name = name;
      keyword = kw;
      createColumn = column;
    }

    public string Name { get; private set; }

    /// <summary>
    /// Writes the DROP and/or the CREATE that the type asks for, each followed by a line "GO".
    /// </summary>
    public void Script(SQLDMO_SCRIPT_TYPE type, string file, SQLDMO_SCRIPT2_TYPE type2)
    {
      string quoted = "`" + Name.Replace("`", "``") + "`";
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      if ((type & SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops) != 0)
        sb.Append("DROP " + keyword + " IF EXISTS " + quoted + "\nGO\n");
      if ((type & SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject) != 0)
        sb.Append(db.Query("SHOW CREATE " + keyword + " " + quoted, createColumn)[0] + "\nGO\n");
      File.WriteAllText(file, sb.ToString());
    }
  }

  public class Table : DBObject
  {
    internal Table(Database d, string name) : base(d, name, "TABLE", 1) { }

    /// <summary>The new name is not used: the script keeps the table's own.</summary>
    public void Script(SQLDMO_SCRIPT_TYPE type, string file, string newName, SQLDMO_SCRIPT2_TYPE type2)
    {
      Script(type, file, type2);
    }
  }

  public class StoredProcedure : DBObject
  {
    internal StoredProcedure(Database d, string name) : base(d, name, "PROCEDURE", 2) { }
  }

  public class View : DBObject
  {
    internal View(Database d, string name) : base(d, name, "VIEW", 1) { }
  }
}
