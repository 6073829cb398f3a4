// Stand-in for Visual SourceSafe's COM library (namespace SourceSafeTypeLib), which cannot run
// here: only what VssHelper calls, over a plain folder. The folder holding srcsafe.ini is the
// root project "$" and its sub-folders are projects. Version n of a file item "name" is the file
// "name;n" in its project's folder; "name;checkedout" marks it checked out.
using System;
using System.Collections.Generic;
using System.IO;

namespace SourceSafeTypeLib
{
  [Flags]
  public enum VSSFlags
  {
    VSSFLAG_RECURSNO = 0x1000,
    VSSFLAG_RECURSYES = 0x2000,
    VSSFLAG_FORCEDIRNO = 0x10000
  }

  public enum VSSItemType
  {
    VSSITEM_PROJECT = 0,
    VSSITEM_FILE = 1
  }

  public interface IVSSVersion
  {
    string Label { get; }
    int VersionNumber { get; }
  }

  public interface IVSSItem
  {
    int Type { get; }
    string Name { get; }
    List<VSSItem> get_Items(bool includeDeleted);
    void Checkout(string comment, string local, int flags);
    void Checkin(string comment, string local, int flags);
    void UndoCheckout(string local, int flags);
    void Add(string local, string comment, int flags);
    List<IVSSVersion> get_Versions(int flags);
    IVSSItem get_Version(int version);
    void Get(ref string local, int flags);
  }

  public class VSSDatabase
  {
    private string root;

    /// <summary>User and password are not checked.</summary>
    public void Open(string srcsafeIni, string user, string password)
    {
      if (!File.Exists(srcsafeIni))
        throw new FileNotFoundException("No SourceSafe database at " + srcsafeIni);
      root = Path.GetDirectoryName(Path.GetFullPath(srcsafeIni));
    }

    public IVSSItem get_VSSItem(string spec, bool includeDeleted)
    {
      string path = Path.Combine(root, spec.TrimStart('$').Trim('/'));
      if (Directory.Exists(path))
        return new VSSItem(path, null, 0);
      VSSItem file = new VSSItem(Path.GetDirectoryName(path), Path.GetFileName(path), 0);
      if (file.Latest == 0)
        throw new ArgumentException("No SourceSafe item " + spec);
      return file;
    }
  }

  public class VSSVersion : IVSSVersion
  {
    public string Label { get; set; }
    public int VersionNumber { get; set; }
  }

  /// <summary>
  /// A project (file name null) or a file item of the project folder; a version above zero pins
  /// the item to that version.
  /// </summary>
  public class VSSItem : IVSSItem
  {
    private string folder;
    private string file;
    private int version;

    internal VSSItem(string projectFolder, string fileName, int v)
    {
      folder = projectFolder;
      file = fileName;
      version = v;
    }

    public int Type
    {
      get { return (int)(file == null ? VSSItemType.VSSITEM_PROJECT : VSSItemType.VSSITEM_FILE); }
    }

    public string Name
    {
      get { return file ?? Path.GetFileName(folder); }
    }

    private string VersionPath(int n)
    {
      return Path.Combine(folder, file + ";" + n);
    }

    private string MarkPath
    {
      get { return Path.Combine(folder, file + ";checkedout"); }
    }

    internal int Latest
    {
      get
      {
        int n = 0;
        while (File.Exists(VersionPath(n + 1)))
          n++;
        return n;
      }
    }

    /// <summary>The projects and file items directly inside this project.</summary>
    public List<VSSItem> get_Items(bool includeDeleted)
    {
      List<VSSItem> items = new List<VSSItem>();
      foreach (string d in Directory.GetDirectories(folder))
        items.Add(new VSSItem(d, null, 0));
      foreach (string f in Directory.GetFiles(folder, "*;1"))
        items.Add(new VSSItem(folder, Path.GetFileName(f).Substring(0, Path.GetFileName(f).Length - 2), 0));
      return items;
    }

    public void Checkout(string comment, string local, int flags)
    {
      File.Copy(VersionPath(Latest), local, true);
      File.WriteAllText(MarkPath, local);
    }

    /// <summary>
    /// Stores the local file as the next version; on a project, of its item of the same name.
    /// </summary>
    public void Checkin(string comment, string local, int flags)
    {
      if (file == null)
      {
        Add(local, comment, flags);
        return;
      }
      File.Copy(local, VersionPath(Latest + 1));
      File.Delete(MarkPath);
    }

    /// <summary>Local files are left as they are.</summary>
    public void UndoCheckout(string local, int flags)
    {
      File.Delete(MarkPath);
    }

    /// <summary>Stores the local file as an item of this project named after the file.</summary>
    public void Add(string local, string comment, int flags)
    {
      new VSSItem(folder, Path.GetFileName(local), 0).Checkin(comment, local, flags);
    }

    /// <summary>Newest first, with empty labels.</summary>
    public List<IVSSVersion> get_Versions(int flags)
    {
      List<IVSSVersion> versions = new List<IVSSVersion>();
      for (int n = Latest; n > 0; n--)
        versions.Add(new VSSVersion { Label = string.Empty, VersionNumber = n });
      return versions;
    }

    public IVSSItem get_Version(int v)
    {
      return new VSSItem(folder, file, v);
    }

    public void Get(ref string local, int flags)
    {
      File.Copy(VersionPath(version > 0 ? version : Latest), local, true);
    }
  }
}
