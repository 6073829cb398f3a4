/*
 * Runs the built program as a child process in a fresh working folder that holds an empty
 * SourceSafe folder, against the Dev and Prod databases. Console answers are fed through standard
 * input, such as "N\n" for one question. Each test checks production's procedure bodies, the
 * "name;n" version files in the SourceSafe folder, the console output and SqlUpdate.log.
 */
using System.IO;
using Xunit;
using static SqlUpdate.Tests.Helpers;

namespace SqlUpdate.Tests
{
  /// <summary>Each job as a user runs it: the built program in a working folder.</summary>
  public class JobTests
  {
    private readonly string dir = NewWorkFolder();
    private readonly string name = NewName();

    private void Proc(string db, string body)
    {
      // Dropping first lets a test redefine the same procedure. The body is wrapped in BEGIN ...
      // END, so "SELECT 1;" reads back from Body as "BEGIN SELECT 1; END".
      Exec(db, "DROP PROCEDURE IF EXISTS " + name + "; CREATE PROCEDURE " + name + "() BEGIN " + body + " END");
    }

    /// <summary>Production's procedure, with the given body, synced into SourceSafe.</summary>
    private void InVss(string body)
    {
      Proc(Prod, body);
      // Each sync stores production's script as the next version, so two calls give versions 1 and
      // 2.
      Run(dir, "", name, "/sync");
    }

    [Fact]
    public void NoArgumentsPrintsUsage()
    {
      Assert.Contains("SqlUpdate object_name [/sync] [/test]", Run(dir, ""));
    }

    [Fact]
    public void UpdateAppliesDevelopmentToProductionAndVss()
    {
      Proc(Dev, "SELECT 1;");
      Run(dir, "", name);
      Assert.Equal("BEGIN SELECT 1; END", Body(Prod, name));
      // Besides production, the update checks the development script into SourceSafe as version 1.
      Assert.Single(Versions(dir, name));
      Assert.Contains(name + "\t  Update Success", Log(dir));

      // A second run with nothing changed reports the objects as the same and logs No Update.
      Assert.Contains("is the same", Run(dir, "", name));
      Assert.Contains(name + "\t  No Update - The development object and production object is the same.", Log(dir));
    }

    [Fact]
    public void ValidationOffersProductionToVss()
    {
      Proc(Dev, "SELECT 1;");
      InVss("SELECT 0;");
      Proc(Prod, "SELECT 1;");
      // Development and production agree, but SourceSafe holds "SELECT 0;". Answering N keeps one
      // version; the Y run below adds production's body as version 2.
      Assert.Contains("not match the version in the source safe", Run(dir, "N\n", name));
      Assert.Single(Versions(dir, name));
      Assert.Contains("Validation - Ignore difference", Log(dir));

      Run(dir, "Y\n", name);
      Assert.Equal(2, Versions(dir, name).Length);
      Assert.Contains("SELECT 1;", File.ReadAllText(Path.Combine(dir, "vss", "SqlScripts", "StoredProcedures", "dbo." + name + ".PRC;2")));
      Assert.Contains("Validation - Update to VSS from production.", Log(dir));
    }

    [Fact]
    public void ConflictWritesReportAndAsks()
    {
      Proc(Dev, "SELECT 1;");
      // Production has a line that development lacks. Both questions are answered N, so production
      // keeps its two lines, and the report shows the extra line with its space as "&nbsp;".
      Proc(Prod, "SELECT 1;\nSELECT 2;");
      string output = Run(dir, "N\nN\n", name);
      Assert.Contains("update current object to production anyway?", output);
      Assert.Contains("SELECT&nbsp;2;", File.ReadAllText(Path.Combine(dir, name + ".html")));
      Assert.Equal("BEGIN SELECT 1;\nSELECT 2; END", Body(Prod, name));
      Assert.Contains("No Update  - The development script is not update the production.", Log(dir));
    }

    [Fact]
    public void SyncAddsProductionScriptUnderItsTypeFolder()
    {
      Exec(Prod, "CREATE VIEW " + name + " AS SELECT 1 AS one");
      Run(dir, "", name, "/sync");
      // The first sync adds the view as version 1 under Views as "dbo.<name>.VIW". The second adds
      // version 2 and logs a plain "Synchronize" line, which the trailing "\n" tells apart from
      // "Synchronize (add)".
      Assert.Contains("VIEW `" + name + "`", File.ReadAllText(Path.Combine(dir, "vss", "SqlScripts", "Views", "dbo." + name + ".VIW;1")));
      Assert.Contains("Synchronize (add)", Log(dir));

      Exec(Prod, "ALTER VIEW " + name + " AS SELECT 2 AS two");
      Run(dir, "", name, "/sync");
      Assert.Contains("AS `two`", File.ReadAllText(Path.Combine(dir, "vss", "SqlScripts", "Views", "dbo." + name + ".VIW;2")));
      Assert.Contains(name + "\t  Synchronize\n", Log(dir));
    }

    [Fact]
    public void RollbackAppliesPreviousVssVersion()
    {
      Proc(Dev, "SELECT 2;");
      InVss("SELECT 0;");
      InVss("SELECT 1;");
      // With versions "SELECT 0;" and then "SELECT 1;", rollback applies version 1 to production,
      // not development's "SELECT 2;".
      Run(dir, "", name, "/rollback");
      Assert.Equal("BEGIN SELECT 0; END", Body(Prod, name));
      Assert.Contains(name + "\t  Rollback", Log(dir));
    }

    [Fact]
    public void ListFileNamesEveryObject()
    {
      // The comment line and the blank line are skipped: the log has no "#", while each of the two
      // names gets its own line.
      File.WriteAllText(Path.Combine(dir, "list.txt"), "# objects\n\n" + name + "\n" + name + "_b\n");
      Run(dir, "", "-f", "list.txt", "/silence");
      Assert.Contains(name + "\t[SilenceMode(Y)]  No Update - The development object script is not existed.", Log(dir));
      Assert.Contains(name + "_b\t", Log(dir));
      Assert.DoesNotContain("#", Log(dir));

      // A list file that does not exist is reported on the console.
      Assert.Contains("UnExpected Exception", Run(dir, "", "-f", "missing.txt"));
    }

    [Fact]
    public void TestModeChangesNothing()
    {
      Proc(Dev, "SELECT 1;");
      Run(dir, "", name, "/test");
      // In /test mode neither production nor SourceSafe changes, yet the log still records
      // success, marked [TestMode].
      Assert.Null(Body(Prod, name));
      Assert.Empty(Versions(dir, name));
      Assert.Contains(name + "\t[TestMode]  Update Success", Log(dir));

      InVss("SELECT 0;");
      Run(dir, "", name, "/sync", "/test");
      // A sync in test mode must not leave the item marked as checked out.
      Assert.False(File.Exists(Path.Combine(dir, "vss", "SqlScripts", "StoredProcedures", "dbo." + name + ".PRC;checkedout")));
    }

    [Fact]
    public void SilenceAnswersWithoutConsole()
    {
      Proc(Dev, "SELECT 1;");
      Proc(Prod, "SELECT 1;\nSELECT 2;");
      // /silence:N answers every question N even though standard input offers Y. A plain /silence
      // later answers Y.
      Run(dir, "Y\nY\n", name, "/silence:N");
      Assert.Equal("BEGIN SELECT 1;\nSELECT 2; END", Body(Prod, name));
      Assert.Empty(Versions(dir, name));
      Assert.Contains("[SilenceMode(N)]  No Update  -", Log(dir));

      Run(dir, "", name, "/silence");
      Assert.Equal("BEGIN SELECT 1; END", Body(Prod, name));
      Assert.Contains("[SilenceMode(Y)]  Update  - The development script updated the production.", Log(dir));
    }

    [Fact]
    public void NoUpdateVssLeavesVss()
    {
      // /noupdatevss updates production from development while leaving SourceSafe at its single
      // version.
      Proc(Dev, "\nSELECT 1;\nSELECT 2;\n");
      InVss("\nSELECT 1;\n");
      Run(dir, "", name, "/noupdatevss");
      Assert.Equal("BEGIN \nSELECT 1;\nSELECT 2;\n END", Body(Prod, name));
      Assert.Single(Versions(dir, name));
      Assert.Contains(name + "\t  Update Success", Log(dir));
    }
  }
}
