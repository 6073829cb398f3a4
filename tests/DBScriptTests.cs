/*
 * Scripts a table, a view and a procedure of the development database through DBScript on
 * "localhost". The tests check the object type it finds, the file path it builds under the working
 * directory's "localhost" folder, and the script text. They also check what happens when the
 * object or the whole database is missing.
 */
using System.IO;
using Xunit;
using static SqlUpdate.Tests.Helpers;

namespace SqlUpdate.Tests
{
  public class DBScriptTests
  {
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own random prefix and its
    /// objects do not clash with those left in the shared database.
    /// </summary>
    private readonly string name = NewName();

    private DBScript Script(string db, string obj)
    {
      DBScript script = new DBScript("localhost", db, obj, "");
      script.ScriptIt();
      return script;
    }

    [Fact]
    public void EachTypeIsScriptedWithDropAndCreate()
    {
      Exec(Dev, "CREATE TABLE " + name + "_t (id INT); CREATE VIEW " + name + "_v AS SELECT id FROM " + name + "_t;"
        + "CREATE PROCEDURE " + name + "_p() BEGIN SELECT 1; END");
      // The "dbo." owner and the upper-case "_T" are passed on purpose: the asserts below expect
      // the path and script to use the table's own name, "..._t".
      DBScript table = Script(Dev, "dbo." + name + "_T");
      DBScript view = Script(Dev, name + "_v");
      DBScript proc = Script(Dev, name + "_p");

      Assert.Equal(ScriptObjectTypes.Table, table.ScriptObjectType);
      Assert.Equal(ScriptObjectTypes.View, view.ScriptObjectType);
      Assert.Equal(ScriptObjectTypes.StoredProcedure, proc.ScriptObjectType);
      Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "localhost", Dev + "_" + name + "_t.sql"), table.GetFilePath());
      Assert.StartsWith("DROP TABLE IF EXISTS `" + name + "_t`\nGO\nCREATE TABLE `" + name + "_t`", File.ReadAllText(table.GetFilePath()));
      // The view's script must not name the database anywhere in it.
      Assert.DoesNotContain(Dev, File.ReadAllText(view.GetFilePath()));
      Assert.EndsWith("BEGIN SELECT 1; END\nGO\n", File.ReadAllText(proc.GetFilePath()));
    }

    [Fact]
    public void MissingObjectLeavesNoFileAndMissingDatabaseIsSaid()
    {
      DBScript missing = Script(Dev, name);
      Assert.False(File.Exists(missing.GetFilePath()));
      // A missing object in an existing database still gives true; only the unknown database on
      // the next line gives false.
      Assert.True(missing.IsScriptExist);

      Assert.False(Script(name, name).IsScriptExist);
    }
  }
}
