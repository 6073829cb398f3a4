/*
 * Writes two texts to a.sql and b.sql in a fresh working folder and checks the DiffResult that
 * ScriptDiff gives for them. The first text is development, the second production, as the
 * missing-file results show. The comparison also writes an HTML report named obj.html.
 */
using System.IO;
using Xunit;

namespace SqlUpdate.Tests
{
  public class ScriptDiffTests
  {
    private readonly string dir = Helpers.NewWorkFolder();

    /// <summary>Compares two texts; a null text is a missing file.</summary>
    private DiffResult Compare(string textA, string textB)
    {
      string a = Path.Combine(dir, "a.sql"), b = Path.Combine(dir, "b.sql");
      // Deleting both files first makes a null text mean a missing file, even after an earlier
      // Compare in the same test.
      File.Delete(a);
      File.Delete(b);
      if (textA != null)
        File.WriteAllText(a, textA);
      if (textB != null)
        File.WriteAllText(b, textB);
      ScriptDiff diff = new ScriptDiff(a, b, Path.Combine(dir, "obj"));
      diff.Compare();
      return diff.ResultType;
    }

    [Fact]
    public void ResultFollowsTheLinesEachSideLacks()
    {
      // Here only production lacks lines (b and d), giving CanUpdate; in the next case each side
      // lacks one, giving Confliction.
      Assert.Equal(DiffResult.CanUpdate, Compare("a\nb\n\nc\nd", "a\nc"));
      Assert.Equal(DiffResult.Confliction, Compare("a\nx\nc", "a\nc\nb"));
      Assert.Contains("<td>3<td><span xstyle='width:100%' class=\"i\">b</span>", File.ReadAllText(Path.Combine(dir, "obj.html")));
      // Differences only in spacing, letter case and blank lines count as Same.
      Assert.Equal(DiffResult.Same, Compare("SELECT  a,b\r\n\r\nFROM t\n", "  select a, b\nfrom T\n\n"));
    }

    [Fact]
    public void MissingFilesGiveTheirOwnResults()
    {
      Assert.Equal(DiffResult.NoScriptExited, Compare(null, null));
      Assert.Equal(DiffResult.DevelopmentNotExisted, Compare(null, "a"));
      Assert.Equal(DiffResult.ProductionNotExisted, Compare("a", null));
    }
  }
}
