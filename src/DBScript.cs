/*
 * Writes one named database object as a drop-and-create script through SQL-DMO, to "<current
 * dir>\<server>\<db>_<object lowercased>.sql". ScriptIt first deletes any old file, connects with
 * Windows authentication, finds the database by case-insensitive name and tries tables, stored
 * procedures and views in turn. It always disconnects at the end. If the object is not found, no
 * file remains and ScriptObjectType stays NotTyped, so callers test File.Exists on GetFilePath.
 */
using System;

namespace SqlUpdate
{
  public class DBScript
  {
    private string m_servername;
    private string m_dbname;
    private string m_ScriptObject;
    private string m_type;
    private string m_targetPath;

    private SQLDMO.SQLServerClass m_sqlserver;
    private ScriptObjectTypes m_objtype = ScriptObjectTypes.NotTyped;
    /// <summary>
    /// Starts true. ScriptIt sets it false only when the database is missing, not when the object
    /// is missing.
    /// </summary>
    private bool _isScriptExist = true;

    private enum Db_Types {Defaults, Functions, Rules, SPs, Tables, Triggers, UDTs, Views}


    public DBScript(string servername, string dbname, string objectname, string type)
    {
      m_servername = servername;
      m_dbname = dbname;
      ScriptObject = objectname;
      // Each server gets its own subfolder of the working directory, so development and production
      // scripts of the same object do not collide when the server names differ.
      m_targetPath = System.IO.Path.Combine(Environment.CurrentDirectory, m_servername);
      m_type = type;
    }

    /// <summary>
    /// A leading lowercase "dbo." is removed, so "dbo.GetOrders" is stored as "GetOrders". Other
    /// owner prefixes are kept as given.
    /// </summary>
    public string ScriptObject
    {
      set
      {
        if (!value.StartsWith("dbo."))
          m_ScriptObject = value;
        else
          m_ScriptObject = value.Substring(4);
      }
      get{return m_ScriptObject;}
    }
    public string ServerName { get{return m_servername;}}
    public string DBName { get{return m_dbname;}}
    public bool IsScriptExist
    {
      set{_isScriptExist = value;}
      get{return _isScriptExist;}
    }    

    public ScriptObjectTypes ScriptObjectType
    {
      set{m_objtype = value;}
      get{return m_objtype;}
    }

    /// <summary>
    /// Uses integrated login with empty credentials. On failure the field is reset to null before
    /// the exception is rethrown.
    /// </summary>
    private void Connect()
    {
      try
      {
        m_sqlserver =new SQLDMO.SQLServerClass();
        m_sqlserver.LoginSecure = true;
        m_sqlserver.Connect(m_servername, "", "");
      }
      catch
      {
        m_sqlserver = null;
        throw;
      }
    }
    /// <summary>
    /// Names match case-insensitively. The first match is scripted with its drop statement,
    /// recorded as a table, and the search stops.
    /// </summary>
    private void ScriptTable(SQLDMO.Database db)
    {
      foreach (SQLDMO.Table t in db.Tables)
        if (t.Name.ToLower().Equals(ScriptObject.ToLower()))
        {
          t.Script(SQLDMO.SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops | SQLDMO.SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject, GetFilePath(), "",SQLDMO.SQLDMO_SCRIPT2_TYPE.SQLDMOScript2_AnsiFile);	
          ScriptObjectType = ScriptObjectTypes.Table;
          break;
        }
    }
    private void ScriptStoredProcedure(SQLDMO.Database db)
    {
      foreach (SQLDMO.StoredProcedure s in db.StoredProcedures)
        if (s.Name.ToLower().Equals(ScriptObject.ToLower()))
        {
          s.Script(SQLDMO.SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops | SQLDMO.SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject, GetFilePath(), SQLDMO.SQLDMO_SCRIPT2_TYPE.SQLDMOScript2_AnsiFile);	
          ScriptObjectType = ScriptObjectTypes.StoredProcedure;
          break;
        }
    }

    private void ScriptView(SQLDMO.Database db)
    {
      foreach (SQLDMO.View v in db.Views)
        if (v.Name.ToLower().Equals(ScriptObject.ToLower()))
        {
          v.Script(SQLDMO.SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops | SQLDMO.SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject, GetFilePath(), SQLDMO.SQLDMO_SCRIPT2_TYPE.SQLDMOScript2_AnsiFile);	
          ScriptObjectType = ScriptObjectTypes.View;
          break;
        }
    }

    public string GetFilePath()
    {
      // For database "Sales" and object "GetOrders", this gives "<current
      // dir>\<server>\Sales_getorders.sql".
      return System.IO.Path.Combine(m_targetPath, m_dbname + "_" + ScriptObject.ToLower() + ".sql");
    }

    public void ScriptIt()
    {
      try
      {
        string filepath = GetFilePath();
        // The read-only attribute is cleared because deleting a read-only file fails.
        if (System.IO.File.Exists(filepath))
        {
          //remove all script files even it was the Readonly files from VSS labs
          System.IO.FileInfo fi = new System.IO.FileInfo(filepath);
          if ((fi.Attributes & System.IO.FileAttributes.ReadOnly)!= 0)
            fi.Attributes = fi.Attributes & ~System.IO.FileAttributes.ReadOnly;
          System.IO.File.Delete(GetFilePath());
        }

        // A null database name returns after the old file is deleted, so no file exists and no
        // connection is made.
        if (m_dbname == null) {return;}

        if (m_sqlserver == null)
          Connect();

        bool foundDatabase = false;
        foreach (SQLDMO.Database db in m_sqlserver.Databases)
        {
          if (m_dbname.ToLower() == db.Name.ToLower())
          {
            foundDatabase = true;
            if (!System.IO.Directory.Exists(m_targetPath))
              System.IO.Directory.CreateDirectory(m_targetPath);

            // An empty type tries all three kinds. "/t", "/sp" and "/v" prefixes limit the search
            // to tables, stored procedures or views.
            if (m_type.ToLower().StartsWith("/t") || m_type == string.Empty) 
              ScriptTable(db);
            if (m_type.ToLower().StartsWith("/sp") || m_type == string.Empty) 
              ScriptStoredProcedure(db);
            if (m_type.ToLower().StartsWith("/v") || m_type == string.Empty) 
              ScriptView(db);
            break;
          }
        }            
        if (!foundDatabase)
          IsScriptExist = false;
      }
      finally
      {
        // Runs even when scripting throws, so the server connection is closed and cleared on every
        // path.
        if (m_sqlserver!=null)
        {
          m_sqlserver.DisConnect();
          m_sqlserver = null;
        }
      }
    }
  }
}
