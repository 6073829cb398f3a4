/*
 * Compares and moves database object scripts between a development server, a production server and
 * source control. Switches are read first, then one object name, or a list file of names, is
 * collected. For each object a fresh VssHelper is opened and both databases are scripted to files
 * through DBScript. Sync mode pushes the production script into source control. Otherwise
 * production is first checked against source control, then either a rollback runs or the
 * development script is compared with production and applied through UpdateProcess. The static
 * flags are shared with GetAnswer and WriteLog, and TestMode skips every process while still
 * writing the log.
 */
using System;

namespace SqlUpdate
{
  class App
  {
    /// <summary>
    /// When set, GetAnswer does not read the console and returns SilenceValue instead; WriteLog can
    /// also tag entries with it.
    /// </summary>
    public static bool SilenceMode = false;
    /// <summary>
    /// "/silence:N" sets this to "N". A blank value makes GetAnswer fall back to "Y".
    /// </summary>
    public static string SilenceValue="Y";
    /// <summary>
    /// Set by "/test". Main then skips SyncProcess, UpdateProcess and RollbackProcess but still
    /// logs, and WriteLog marks each line with "[TestMode]".
    /// </summary>
    public static bool TestMode = false;
    public static bool NoUpdateVss = false;

    [STAThread]
    static void Main(string[] args)
    {
      // With no arguments the usage text is printed and nothing else runs.
      if (args.Length == 0)
      {
        Usage();
        return;
      }
      System.Collections.ArrayList objects = new System.Collections.ArrayList();
      string objname = "";
      bool syncmode = false;
      bool fileobject = false;
      bool rollback = false;
      string filename = "";
      // First pass: switches match by trimmed, case-insensitive prefix, so "/SYNC" and
      // "/synchronize" both set syncmode. They must all be known before the second pass, so "-f"
      // may come before or after the file name.
      foreach (string s in args)
      {
        if (s.Trim().ToLower().StartsWith("/sync"))
          syncmode = true;
        if (s.Trim().ToLower().StartsWith("-f"))
          fileobject = true;
        if (s.Trim().ToLower().StartsWith("/test"))
          TestMode = true;
        if (s.Trim().ToLower().StartsWith("/rollback"))
          rollback = true;
        if (s.Trim().ToLower().StartsWith("/noupdatevss"))
          NoUpdateVss = true;
        if (s.Trim().ToLower().StartsWith("/silence"))
        {
          SilenceMode = true;
          // For "/silence:N", IndexOf(":") is 8 and the text from index 9 is "N". A bare
          // "/silence" keeps the default "Y".
          if (s.Trim().IndexOf(":")>0)
            SilenceValue = s.Trim().Substring(s.Trim().IndexOf(":") + 1).Trim();
        }
      }
      // Any argument not starting with "-" or "/" is positional. It is the list file with "-f",
      // otherwise the object name; if several are given, the last one wins.
      foreach (string s in args)
      {
        if (!s.Trim().StartsWith("-") && !s.Trim().StartsWith("/") && s.Trim() != "")
          if (fileobject)
            filename = s.Trim();
          else
            objname = s.Trim();
      }

      string tmpstr;
      try
      {
        // The list file holds one object per line, trimmed. Blank lines and lines starting with
        // "#" are skipped. A read failure, such as a missing file, prints the error and ends the
        // run before anything is logged.
        if (fileobject)
        {
          System.IO.StreamReader sr = new System.IO.StreamReader(filename);
          tmpstr = sr.ReadLine();
          while(tmpstr != null)
          {
            if (!tmpstr.Trim().StartsWith("#") && tmpstr.Trim() != "")
              objects.Add(tmpstr.Trim());
            tmpstr = sr.ReadLine();
          }
          sr.Close();
        }
        else
          objects.Add(objname);
      }
      catch (Exception ex)
      {
        OutputError(ex);
        return;
      }
      
      // Appends a log line holding only the timestamp and empty fields, before any object is
      // handled.
      WriteLog("","");

      // Exceptions from Open or ScriptIt are not caught in this loop, so they end the whole run
      // rather than skipping one object.
      foreach (string objitem in objects)
      {
        Console.WriteLine("--------------------------------------");
        Console.WriteLine("Update/Sync object " + objitem);
        Console.WriteLine("");
        Console.WriteLine("Initialize vss helper and open it ...");

        // Open is called before IsItemExist and LocalFilePath are read further down.
        VssHelper vss = InitHelper();
        vss.ItemName = objitem;
        vss.Open();

        Console.WriteLine("Script object in development database ...");

        // Both scripts are regenerated as files before any comparison. The later steps compare the
        // files named by GetFilePath; a missing file means the object was not found.
        DBScript devscript = InitDevScript(objitem);
        devscript.ScriptIt();

        Console.WriteLine("Script object in production database ...");

        DBScript prodscript = InitProdScript(objitem);
        prodscript.ScriptIt();

        // Sync mode only copies production into source control; the development script is scripted
        // but never compared.
        if (syncmode)
        {
          Console.WriteLine("\nSynchronize action between production and visual sourcesafe  ...");
          // An existing item is checked out first. In test mode the checkout is undone right away
          // so nothing is left checked out.
          if (vss.IsItemExist)
          {
            vss.CheckOut();
            if (!TestMode)
            {
              SyncProcess sync = new SyncProcess(prodscript, vss);
              sync.Execute();
            }
            else
              vss.UndoCheckOut();
            WriteLog(objitem,"Synchronize");
          }
          else
          {
            // A new item gets its source control name from the production object's type, which
            // ScriptIt sets only when it finds the object. No checkout is needed.
            vss.BuildItemName(prodscript.ScriptObjectType);
            if (!TestMode)
            {
              SyncProcess sync = new SyncProcess(prodscript, vss);
              sync.Execute();
            }
            WriteLog(objitem,"Synchronize (add)");
          }
          Console.WriteLine("Synchronize process finished !!!");
        }
        else
        {
          // ScriptDiff gets the production file as file1 and the source control copy as file2, and
          // it also writes the object's .html report.
          Console.WriteLine("\nValidating script between production and visual sourcesafe first ...");
          if (vss.IsItemExist)
          {
            vss.CheckOut();
            ScriptDiff checkdiff = new ScriptDiff(prodscript.GetFilePath(), vss.LocalFilePath, objitem);
            checkdiff.Compare();
            // CanUpdate and Confliction both mean the two copies differ in non-blank lines, so
            // both get the same prompt. Every other result undoes the checkout, including a
            // missing production file.
            switch (checkdiff.ResultType)
            {
              case DiffResult.CanUpdate:
              case DiffResult.Confliction:
                Console.WriteLine("\nProduction script object is not match the version in the source safe.");
                Console.Write("\nDo you want to update current production script to source safe first? (Y/N) ");
                // Only "Y" or "YES", in any case, counts as yes. Declining undoes the checkout so
                // the item is not left checked out.
                string answer = GetAnswer(SilenceMode);
                if (answer.ToUpper() == "Y" || answer.ToUpper() == "YES")
                {
                  if (!TestMode)
                  {
                    SyncProcess sync = new SyncProcess(prodscript, vss);
                    sync.Execute();
                  }
                  else
                  {
                    vss.UndoCheckOut();
                  }
                  // Passing SilenceMode tags the entry with the silence value that answered the
                  // prompt.
                  WriteLog(objitem,"Validation - Update to VSS from production.",SilenceMode);
                }
                else
                {
                  vss.UndoCheckOut();
                  WriteLog(objitem,"Validation - Ignore difference between production and VSS.",SilenceMode);
                }
                break;
              case DiffResult.Same:
              default:
                vss.UndoCheckOut();
                break;
            }
          }
          else
          {
            // Here the name is built from the development object's type, unlike the sync branch,
            // which uses production. An addition is offered only when a production script file
            // exists; if it is declined, nothing is logged.
            vss.BuildItemName(devscript.ScriptObjectType);

            if (System.IO.File.Exists(prodscript.GetFilePath()))
            {
              Console.WriteLine("\nProduction script object is not in the source safe");
              Console.Write("\nDo you want to update current production script to source safe first? (Y/N) ");
              string answer = GetAnswer(SilenceMode);
              if (answer.Trim().ToUpper() == "Y" || answer.Trim().ToUpper() == "YES")
              {
                if (!TestMode)
                {
                  SyncProcess sync = new SyncProcess(prodscript, vss);
                  sync.Execute();
                }
                WriteLog(objitem,"Validation - Add from production to VSS.",SilenceMode);
              }
            }
          }

          // Rollback takes the place of the development-to-production step. It runs only for items
          // already in source control.
          if (rollback)
          {
            if (vss.IsItemExist)
            {
              if (!TestMode)
              {
                RollbackProcess rollbackprocess = new RollbackProcess(prodscript, vss);
                rollbackprocess.Execute();
              }
              WriteLog(objitem,"Rollback");
            }
            else
              WriteLog(objitem,"Rollback item not existed");

            Console.WriteLine("Rollback process finished !!!");
          }
          else
          {
            Console.WriteLine("\n\nUpdating Process between development and production");

            // Here file1 is the development script and file2 is production. DevelopmentNotExisted
            // and NoScriptExited mean there is nothing to apply. ProductionNotExisted means a new
            // object. CanUpdate means production has no non-blank lines missing from development.
            // Confliction means it does.
            ScriptDiff diff = new ScriptDiff(devscript.GetFilePath(), prodscript.GetFilePath(), objitem);
            diff.Compare();
            switch (diff.ResultType)
            {
              case DiffResult.NoScriptExited:
              case DiffResult.DevelopmentNotExisted:
                Console.WriteLine("\nThe development object script is not existed !!!");
                WriteLog(objitem,"No Update - The development object script is not existed.", SilenceMode);
                // continue moves on to the next object and skips the "Update process finished"
                // message.
                continue;
              case DiffResult.Same:
                Console.WriteLine("\nThe development object and production object is the same !!!");
                WriteLog(objitem,"No Update - The development object and production object is the same.", SilenceMode);
                continue;
              case DiffResult.Confliction:
                Console.WriteLine("\nThe production object script has some conficts with the development script !!!");
                Console.WriteLine("Users need to review the difference and fix it.");
                WriteLog(objitem,"Update Conflict - The production object script has some conficts with the development script.", SilenceMode);

                // Opens the report that Compare wrote, named after the object in the current
                // directory, with the shell's default handler for .html files. The prompt below
                // does not wait for the viewer to close.
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName=diff.m_ScriptObject + ".html";
                psi.RedirectStandardOutput = false;
                psi.UseShellExecute = true;
                System.Diagnostics.Process.Start(psi);

                Console.Write("\nDo you still want to update current object to production anyway? (Y/N) ");
                string answer = GetAnswer(SilenceMode);
                if (answer.Trim().ToUpper() == "Y" || answer.Trim().ToUpper() =="YES")
                {
                  if (!TestMode)
                  {
                    //may need to update vss later if user still want to
                    if (vss.IsItemExist)
                      vss.CheckOut();
                    // UpdateProcess gets the development script, the production target and the
                    // helper. The item is checked out first only if it already exists in source
                    // control.
                    UpdateProcess up = new UpdateProcess(devscript, prodscript, vss);
                    up.Execute();
                  }
                  WriteLog(objitem,"Update  - The development script updated the production.", SilenceMode);
                }
                else
                  WriteLog(objitem,"No Update  - The development script is not update the production.", SilenceMode);
                break;
              case DiffResult.ProductionNotExisted:
              case DiffResult.CanUpdate:
                // A new object or a one-sided difference is applied without asking, unless test
                // mode is on.
                if (!TestMode)
                {
                  if (vss.IsItemExist)
                    vss.CheckOut();
                  UpdateProcess up = new UpdateProcess(devscript, prodscript, vss);
                  up.Execute();
                }
                WriteLog(objitem,"Update Success - The development script updated the production script.", SilenceMode);
                break;
            }

            Console.WriteLine("\nUpdate process finished !!!");
          }
        }
      }
    }

    /// <summary>
    /// Reads the source control login, database path and project path from the app config, and uses
    /// the current directory as the recursive local working folder.
    /// </summary>
    public static VssHelper InitHelper()
    {
      VssHelper vss = new VssHelper();

      vss.UserName = System.Configuration.ConfigurationSettings.AppSettings["vss_username"];
      vss.Password = System.Configuration.ConfigurationSettings.AppSettings["vss_password"];
      vss.LocalPath = new System.IO.DirectoryInfo(".");
      vss.Recursive = true;

      vss.DBPath = System.Configuration.ConfigurationSettings.AppSettings["vss_dbpath"];
      vss.Path = System.Configuration.ConfigurationSettings.AppSettings["vss_path"];

      return vss;
    }

    /// <summary>
    /// The empty type string makes DBScript search tables, stored procedures and views. The server
    /// and database names come from the dev_server and dev_db settings.
    /// </summary>
    public static DBScript InitDevScript(string itemname)
    {
      string dev_server = System.Configuration.ConfigurationSettings.AppSettings["dev_server"];
      string dev_db = System.Configuration.ConfigurationSettings.AppSettings["dev_db"];

      return new DBScript(dev_server, dev_db, itemname, "");
    }

    /// <summary>
    /// The same as InitDevScript, but with the prod_server and prod_db settings, so the production
    /// file goes under the production server's folder.
    /// </summary>
    public static DBScript InitProdScript(string itemname)
    {
      string prod_server = System.Configuration.ConfigurationSettings.AppSettings["prod_server"];
      string prod_db = System.Configuration.ConfigurationSettings.AppSettings["prod_db"];

      return new DBScript(prod_server, prod_db, itemname, "");
    }

    public static void Usage()
    {
      Console.WriteLine("-------------------------------------------------------------------------");
      Console.WriteLine("Usage v0.4:\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
      Console.WriteLine("\t\tSqlUpdate object_name [/sync] [/test]\t\t\t\t\t\t\t\t");
      Console.WriteLine("\t\tSqlUpdate -f filename [/silence:Y|N] [/test]\t\t\t\t\t\t");
      Console.WriteLine("\t\t(default silence value as Y)\t\t\t\t\t\t\t\t\t\t");
      Console.WriteLine("\t\t[/sync] synchronize the production and vss\t\t\t\t\t\t\t");
      Console.WriteLine("\t\t[/test]\ttest only, no real update\t\t\t\t\t\t\t\t\t");
      Console.WriteLine("\t\t[/rollback] get a previous version from souce safe and apply to production sql server ");
      Console.WriteLine("\t\t[/noupdatevss]\tNot update the new script into vss\t\t\t\t\t");
      Console.WriteLine("\t\t\t\t\t\t(sometimes if users only want to udpate object to server and not touch vss.)");
      Console.WriteLine("");
      Console.WriteLine("\t\t(need to set up the config file for the sqlserver/vss location)\t\t");
      Console.WriteLine("-------------------------------------------------------------------------");
      Console.WriteLine("");
    }
    public static void WriteLog(string objectname, string message)
    {
      WriteLog(objectname, message, false);
    }
    /// <summary>
    /// Opens SqlUpdate.log in the current directory in append mode on every call. Each line is the
    /// timestamp, a tab, the object, a tab, the optional "[TestMode]" and "[SilenceMode(Y)]" tags,
    /// two spaces and the message. The two-argument overload never adds the silence tag.
    /// </summary>
    public static void WriteLog(string objectname, string message, bool silencemode)
    {
      System.Text.StringBuilder strlog = new System.Text.StringBuilder();
      System.IO.StreamWriter sw =new System.IO.StreamWriter("SqlUpdate.log", true);
      
      strlog.Append(DateTime.Now.ToString());
      strlog.Append("\t");
      strlog.Append(objectname);
      strlog.Append("\t");
      strlog.Append(TestMode? "[TestMode]" : "");
      strlog.Append(silencemode? "[SilenceMode(" + SilenceValue + ")]" : "");
      strlog.Append("  ");
      strlog.Append(message);
      sw.WriteLine(strlog.ToString());
      
      sw.Flush();
      sw.Close();
    }
    /// <summary>
    /// Prints only the exception message, not the stack trace.
    /// </summary>
    public static void OutputError(Exception ex)
    {
      Console.WriteLine("UnExpected Exception: \n\n" + ex.Message);
    }

    /// <summary>
    /// In silence mode this echoes and returns SilenceValue, or "Y" if SilenceValue is blank.
    /// Otherwise it returns the next console line, which is null at the end of input.
    /// </summary>
    public static string GetAnswer(bool silence)
    {
      if (silence)
      {
        string answer = "Y";
        if (SilenceValue.Trim() != string.Empty)
          answer = SilenceValue;
        Console.WriteLine("\nAnswer (silence): " + answer);
        return answer;
      }
      else
      {
        return Console.ReadLine();
      }
    }
  }
}
