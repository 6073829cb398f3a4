/*
 * Drives VssHelper against a SourceSafe folder inside a fresh working folder, rooted at
 * $/SqlScripts. In that folder, version n of an item is the file "name;n" in its type's project
 * folder. The tests check item search, naming and checking in a new item, and fetching the
 * previous version into the local folder.
 */
using System;
using System.IO;
using Xunit;

namespace SqlUpdate.Tests
{
  public class VssHelperTests
  {
    private readonly string dir = Helpers.NewWorkFolder();

    private string Project(string folder)
    {
      return Path.Combine(dir, "vss", "SqlScripts", folder);
    }

    private VssHelper Helper(string itemName)
    {
      VssHelper vss = new VssHelper();
      vss.DBPath = Path.Combine(dir, "vss", "srcsafe.ini");
      vss.Path = "$/SqlScripts";
      vss.LocalPath = new DirectoryInfo(dir);
      vss.ItemName = itemName;
      // Open comes last, after DBPath points at the srcsafe.ini that NewWorkFolder writes.
      vss.Open();
      return vss;
    }

    [Fact]
    public void SearchMatchesTheMiddleOfTheItemName()
    {
      File.WriteAllText(Path.Combine(Project("StoredProcedures"), "dbo.get_customers.PRC;1"), "");
      File.WriteAllText(Path.Combine(Project("StoredProcedures"), "dbo.get_customer.PRC;1"), "");
      Directory.CreateDirectory(Path.Combine(Project("Views"), "Old"));
      File.WriteAllText(Path.Combine(Project("Views"), "Old", "dbo.v.VIW;1"), "");

      // "GET_CUSTOMER" finds dbo.get_customer.PRC and not dbo.get_customers.PRC, so case is
      // ignored and the whole middle part must match. "v" is found in the nested Views/Old
      // project, while "customer" alone finds nothing.
      Assert.Equal("dbo.get_customer.PRC", Helper("GET_CUSTOMER").Item.Name);
      Assert.Equal("dbo.v.VIW", Helper("v").Item.Name);
      Assert.False(Helper("customer").IsItemExist);
    }

    [Fact]
    public void BuildItemNameNamesANewItemUnderItsTypeFolder()
    {
      VssHelper vss = Helper("orders");
      // A table becomes "dbo.<name>.TAB" under Tables; NotTyped below becomes ".SQL" under
      // RulesDefaultsFncts.
      vss.BuildItemName(ScriptObjectTypes.Table);
      Assert.Equal("dbo.orders.TAB", vss.ItemName);
      File.WriteAllText(vss.LocalFilePath, "CREATE TABLE orders");
      // Checking in the file at LocalFilePath stores it as version 1.
      vss.CheckIn();
      Assert.Equal("CREATE TABLE orders", File.ReadAllText(Path.Combine(Project("Tables"), "dbo.orders.TAB;1")));

      vss = Helper("f");
      vss.BuildItemName(ScriptObjectTypes.NotTyped);
      Assert.Equal("RulesDefaultsFncts", vss.ItemFolder);
      Assert.Equal("dbo.f.SQL", vss.ItemName);
    }

    [Fact]
    public void PreviousVersionNeedsTwoVersions()
    {
      File.WriteAllText(Path.Combine(Project("Views"), "dbo.v.VIW;1"), "first");
      // With only version 1 there is no previous version, so an ApplicationException is thrown.
      // Once version 2 exists, version 1 is copied into the working folder under the bare item
      // name.
      Assert.Throws<ApplicationException>(() => Helper("v").GetPreviousVersion());

      File.WriteAllText(Path.Combine(Project("Views"), "dbo.v.VIW;2"), "second");
      Helper("v").GetPreviousVersion();
      Assert.Equal("first", File.ReadAllText(Path.Combine(dir, "dbo.v.VIW")));
    }
  }
}
