/*
 * Copies the production script over the checked-out local copy and checks it in; on any failure it
 * prints the error and undoes the checkout.
 */
using System;

namespace SqlUpdate
{
  public class SyncProcess : IProcess
  {
    private DBScript scriptFrom ;
    private VssHelper vss = null;

    public SyncProcess(DBScript s, VssHelper v)
    {
      scriptFrom = s;
      vss =v;
    }
    public void Execute()
    {
      try
      {
        System.IO.File.Copy(scriptFrom.GetFilePath(), vss.LocalFilePath, true);
        vss.CheckIn();                
      }
      catch (Exception ex)
      {
        Console.WriteLine("Update VSS Exception: " + ex.Message); 
        Console.WriteLine("Rollback the updatd storedprocedure");

        // Undoing the checkout keeps the item from staying checked out after a failed copy or
        // check-in.
        vss.UndoCheckOut();
      }
    }
  }
}
