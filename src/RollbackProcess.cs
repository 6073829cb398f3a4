using System;

namespace SqlUpdate
{
  /// <summary>
  /// Applies the previous VSS version of the object to production through osql.
  /// </summary>
  public class RollbackProcess : IProcess
  {
    private DBScript scriptTo;
    private VssHelper vss = null;
    private string osql_path = "";
    public RollbackProcess(DBScript s1, VssHelper v)
    {
      scriptTo = s1;//targe script, i.e the script needs to update to production
      vss = v;//vss source safe helper object 
      osql_path = System.Configuration.ConfigurationSettings.AppSettings["osql_path"];
    }

    public void Execute()
    {
      //first check get file from vss.
      try
      {
        // Production's local script is overwritten with the previous version. If this fails,
        // nothing is sent to the server.
        vss.GetPreviousVersion();
        System.IO.File.Copy(vss.LocalFilePath, scriptTo.GetFilePath(), true);
      }
      catch (Exception ex)
      {
        Console.WriteLine("Rollback VSS Exception: " + ex.Message);
        return;
      }
     
      //second step
      try
      {
        // The type comes from scripting production. An object not found there stays NotTyped and
        // is not refused.
        if (scriptTo.ScriptObjectType == ScriptObjectTypes.Table)
          throw new System.ApplicationException("You are not allowed to update a table object to sqlserver. \n Only /sync option will be accepted.");

        string command = osql_path;
        // -E runs osql with Windows authentication, and -i takes the script file.
        string arguments = " -S " + scriptTo.ServerName + " -d " + scriptTo.DBName + " -E -i \"" + scriptTo.GetFilePath() + "\"";
        System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(command, arguments);
        psi.RedirectStandardOutput = false;
        // osql is waited on, and an exit code other than 0 is reported as a failure.
        using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(psi))
        {
          process.WaitForExit();
          if (process.ExitCode != 0)
            throw new System.ApplicationException("osql exited with code " + process.ExitCode + ".");
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("Update SQL Exception: " + ex.Message);
      }
    }
  }
}
