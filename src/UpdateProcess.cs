using System;
using System.Diagnostics;
using System.IO;
using System.Configuration;

namespace SqlUpdate
{
	/// <summary>
	/// UpdateProcess is a concrete implementation of the IProcess interface. 
	/// This process's declared responsibility is to Update script by pushing local script(snapshot) to VSS
	/// and also update to sql database 
	/// </summary>
	public class UpdateProcess:IProcess
	{
		//fields
		private DBScript scriptFrom;
		private DBScript scriptTo;
		private VssHelper vss=null;
		private string osql_path="";

		//constructor
		/// <summary>
		/// Create new Instance of UpdateProcess
		/// </summary>
		/// <param name="s1">DBScript to be updated and checkin to VSS</param>
		/// <param name="s2">DBScript destination</param>
		/// <param name="v">VssHelper</param>
		public UpdateProcess(DBScript s1, DBScript s2, VssHelper v)		
		{
			scriptFrom=s1;
			scriptTo=s2;
			vss=v;
			osql_path=ConfigurationSettings.AppSettings["osql_path"];
		}
		/// <summary>
		/// Checkin changes to VSS and update the sql database from snapshot file
		/// </summary>
		public void Execute()
		{
			//update VSS
			try
			{
				if(!App.NoUpdateVss) //if there is no /noupdatevss flag
				{
					// Overwrites the checked-out working file with the local script before
					// check-in.
					File.Copy(scriptFrom.GetFilePath(), vss.LocalFilePath, true);
					vss.CheckIn();
				}
				else //else undo the checkout
				{
					vss.UndoCheckOut();
				}

			}
			catch(Exception ex)
			{
				Console.WriteLine("Update VSS Exception: " + ex.Message);
				Console.WriteLine("Rollback the updatd storedprocedure");

				// Any failure in check-in or undo stops before the database step, so the server is
				// never updated after a failed source-control step.
				vss.UndoCheckOut();

				return;
			}

			//update sql database
			try
			{
				// Table scripts are rejected here, after they may already have been checked in.
				if (scriptTo.ScriptObjectType==ScriptObjectTypes.Table)
					throw new ApplicationException("You are not allowed to update a table object to sqlserver. Only a /sync option will be accepted.");

				string cmd=osql_path;
				// -E uses Windows authentication; the script run is the working copy just checked
				// in.
				string param = " -S " + QuoteArgument(scriptTo.ServerName) + " -d " + QuoteArgument(scriptTo.DBName) + " -E -i " + QuoteArgument(vss.LocalFilePath);

				if(App.NoUpdateVss)
				{
					// Without a source-control update, the local script file is run directly
					// instead.
					param = " -S " + QuoteArgument(scriptTo.ServerName) + " -d " + QuoteArgument(scriptTo.DBName) + " -E -i " + QuoteArgument(scriptFrom.GetFilePath());
				}

				ProcessStartInfo info = new ProcessStartInfo(cmd, param);
				info.RedirectStandardOutput=false;
				// osql is waited on, and an exit code other than 0 is reported as a failure.
				using (Process process = Process.Start(info))
				{
					process.WaitForExit();
					if (process.ExitCode!=0)
						throw new ApplicationException("osql exited with code " + process.ExitCode + ".");
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine("Update SQL Exception: " + ex.Message);
			}
		}

		/// <summary>
		/// Wraps a command-line value in quotes so it is passed as a single argument.
		/// </summary>
		private static string QuoteArgument(string value)
		{
			if (value == null)
				value = string.Empty;
			// Embedded quotes are removed rather than escaped; a null value becomes an empty
			// quoted argument.
			return "\"" + value.Replace("\"", string.Empty) + "\"";
		}
	}
}
