using System;
using System.IO;
using System.Web;
using SourceSafeTypeLib;
using System.Globalization;

namespace SqlUpdate
{
	/// <summary>
	/// Represents the VssHelper class
	/// </summary>
	public class VssHelper
	{
		private VSSDatabase _database;
		private IVSSItem _item;
		/// <summary>
		/// Combined flag passed to Checkout, Add, Checkin and UndoCheckout; it always asks for
		/// recursion and the Recursive property is never consulted.
		/// </summary>
		protected const VSSFlags RecursiveFlag = VSSFlags.VSSFLAG_RECURSYES|VSSFlags.VSSFLAG_FORCEDIRNO;
		private string _dbPath;
		private string _path;
		private string _version;
		private DirectoryInfo _localPath;
		private string _password = string.Empty;
		private string _userName = string.Empty;
		private bool _recursive = true;
		private string _comment="";
		private string _itemname="";
		private string _itemfolder="";

		/// <summary>
		/// Constructor of the VssHelper instance
		/// </summary>
		public VssHelper()
		{
		}
		/// <summary>
		/// VSS DB Path.
		/// </summary>
		public string DBPath
		{
			get{return _dbPath;}
			set{ _dbPath = value;}
		}
		/// <summary>
		/// VSS solution path/folder.
		/// </summary>
		public string Path
		{
			get{return _path;}
			set{_path=value;}
		}
		/// <summary>
		/// VSS login password.
		/// </summary>
		public string Password
		{
			get{return _password;}
			set{_password=value;}
		}
		/// <summary>
		/// VSS login user.
		/// </summary>
		public string UserName
		{
			get{return _userName;}
			set {_userName=value;}
		}
		/// <summary>
		/// VSS login user.
		/// </summary>
		public virtual string Login
		{
			get
			{
				return UserName;
			}
			set
			{
				UserName=value;
			}
		}

		/// <summary>
		/// VSSDatabase object.
		/// </summary>
		public VSSDatabase Database
		{
			get{return _database;}
			set{_database=value;}
		}

		/// <summary>
		/// VSSItem object.
		/// </summary>
		public IVSSItem Item
		{
			get{return _item;}
			set{_item=value;}
		}

		/// <summary>
		/// Local destination path.
		/// </summary>
		public DirectoryInfo LocalPath
		{
			get{return _localPath;}
			set{_localPath=value;}
		}
		/// <summary>
		/// Local destination file name.
		/// </summary>
		public string LocalFilePath
		{
			get
			{				
				// With no item found or a folder item, the file name comes from ItemName, so
				// BuildItemName must run first; a file item uses its own source-control name.
				// LocalPath must be set or this throws.
				if (Item == null)
					return System.IO.Path.Combine(LocalPath.FullName, ItemName);
				else if (Item.Type == (int)VSSItemType.VSSITEM_PROJECT)
					return System.IO.Path.Combine(LocalPath.FullName, ItemName);
				else
					return System.IO.Path.Combine(LocalPath.FullName, Item.Name);
			}
		}
		/// <summary>
		/// Should VSS checkout/checkin recursively. Default value is true.
		/// </summary>
		public bool Recursive
		{
			get{return _recursive;}
			set{_recursive=value;}
		}

		/// <summary>
		/// Check-in comment.
		/// </summary>
		public string Comment
		{
			get{return _comment;}
			set{_comment=value;}
		}
		/// <summary>
		/// Check-in Item Name.
		/// </summary>
		public string ItemName
		{
			get{return _itemname;}
			set{_itemname=value;}
		}
		/// <summary>
		/// Check-in Item Folder
		/// </summary>
		public string ItemFolder
		{
			get{return _itemfolder;}
			set{_itemfolder=value;}
		}
		/// <summary>
		/// Returns true if the item is already in VSS, false if not.
		/// </summary>
		public bool IsItemExist
		{
			get
			{
				// Runs a full recursive search of Path on every read.
				Open();
				if(Item==null)
					return false;
				return true;
			}
		}


		/// <summary>
		/// Open the Database
		/// </summary>
		public void Open()
		{
			try
			{
				// The database connection is opened once and reused; later calls only repeat the
				// item search.
				if(this._database==null)
				{
					this._database=new VSSDatabase();
					this.Database.Open(DBPath, UserName, Password);
				}
			}
			catch(Exception ex)
			{
				this._database=null;
				throw new ApplicationException(string.Format(CultureInfo.InvariantCulture, "Failed to open database \"{0}\".", DBPath),ex);
			}

			try
			{
				// Item is only assigned on a match and never cleared, so a previous match survives
				// a search that finds nothing.
				RecursiveGetVss_Item(Path, ItemName);
			}
			catch(Exception ex)
			{
				throw new ApplicationException("The \"path\" and/or \"version\" is not valid.", ex);
			}
		}
		/// <summary>
		/// for subfolder search
		/// </summary>
		/// <param name="path"></param>
		/// <param name="itemname"></param>
		protected void RecursiveGetVss_Item(string path,string itemname)
		{
			// Walks every subfolder depth first before looking at later entries of this folder.
			IVSSItem item=Database.get_VSSItem(path,false);			
			foreach(VSSItem i in item.get_Items(false))
			{
				if (i.Type==(int)VSSItemType.VSSITEM_PROJECT)//sub-folder
				{
					// Builds "a/b/Sub" from "/a/b/" by trimming slashes at both ends, so a leading
					// "$/" root becomes "$".
					string newpath=path.Trim(new char[]{'/'}) + "/" + i.Name;
					RecursiveGetVss_Item(newpath,itemname);
				}
				if(i.Type==(int)VSSItemType.VSSITEM_FILE && IsMatch(i.Name,  itemname)) 
				{
					_item=i;		
					// Leaves only this folder's loop; parent levels keep scanning, so a later
					// match elsewhere can overwrite Item.
					break;	
				}
			}
		}
		private bool IsMatch(string vssItemName, string itemname)
		{
			string value=vssItemName;
			// For "dbo.MyProc.PRC" the middle part "MyProc" is compared; with a single dot, as in
			// "dbo.X", the part after the dot, "X".
			int dot1=vssItemName.IndexOf("."), dot2=vssItemName.LastIndexOf(".");
			if (dot1>=0 && dot2>dot1)
				value = vssItemName.Substring(dot1+1, (dot2-dot1-1));
			else if (dot1>=0)
				value = vssItemName.Substring(dot1+1);

			// Case-insensitive comparison, so the caller passes the bare object name, not the
			// decorated one.
			return (value.ToLower() == itemname.ToLower());
		}
		/// <summary>
		/// Check-out latest version from the VSS
		/// </summary>
		public void CheckOut()
		{
			Open();

			if(Item==null)
				throw new ApplicationException("File is not existed");
			try
			{
				switch (Item.Type)
				{
						//assign the path only for file type, For folder type the path will be same as VSS folder
					case (int)VSSItemType.VSSITEM_PROJECT:
						break;
					case (int)VSSItemType.VSSITEM_FILE:
						// Folder items are skipped; only a file item is checked out, to
						// LocalFilePath.
						Item.Checkout(string.Empty, this.LocalFilePath, Convert.ToInt32(RecursiveFlag));
						break;
				}

			}
			catch(Exception ex)
			{
				throw new ApplicationException("The check-out operation failed.", ex);
			}
		}

		/// <summary>
		/// Add New item to VSS
		/// </summary>
		public void Add(string localfilepath)
		{
			// Item must already refer to the target folder; throws if Item is null.
			Item.Add(localfilepath, this.Comment, Convert.ToInt32(RecursiveFlag));
		}
		
		/// <summary>
		/// Check-in latest version to the VSS
		/// </summary>
		public void CheckIn()
		{
						
			Open();
			try
			{
				if (Item==null)
				{
					//add new Item
					Item=Database.get_VSSItem(Path + "/" + ItemFolder,false);
					Item.Add(LocalFilePath,this.Comment, Convert.ToInt32(RecursiveFlag));
				}
				else
					Item.Checkin(this.Comment, LocalFilePath, Convert.ToInt32(RecursiveFlag));
			}
			catch(Exception ex)
			{
				throw new ApplicationException("The check-in operation failed.", ex);
			}
		}
		/// <summary>
		/// Undo Check-out
		/// </summary>
		public void UndoCheckOut()
		{
			Open();
			try
			{
				if(Item != null)
				{
					Item.UndoCheckout(this.LocalPath.FullName + "\\" + Item.Name, Convert.ToInt32(RecursiveFlag));
				}
			}
			catch(Exception ex)
			{
				throw new ApplicationException("The undo checkout operation failed.", ex);
			}
		}

		/// <summary>
		/// Build Item/Folder name based on script type.
		/// </summary>
		/// <param name="type">Script Type.</param>
		public void BuildItemName(ScriptObjectTypes type)
		{
			switch (type)
			{
				case ScriptObjectTypes.Table:
					ItemFolder="Tables";
					// Prefixes and suffixes the current ItemName, so calling this twice decorates
					// the name twice; no other type changes anything.
					ItemName="dbo." + ItemName + ".TAB";
					break;
				case ScriptObjectTypes.StoredProcedure:
					ItemFolder="StoredProcedures";
					ItemName="dbo." + ItemName + ".PRC";
					break;
				case ScriptObjectTypes.View:
					ItemFolder="Views";
					ItemName ="dbo." + ItemName + ".VIW";
					break;
				case ScriptObjectTypes.NotTyped:
					ItemFolder="RulesDefaultsFncts";
					ItemName ="dbo." + ItemName + ".SQL";
					break;
			}
		}

		public void GetPreviousVersion()
		{
			Open();
			if(Item==null)
				throw new ApplicationException("File is not existed");

			int flag=(int)VSSFlags.VSSFLAG_RECURSNO;
			int numVersions=0;
			IVSSVersion v=null;
			// Counts only unlabeled versions; the second one met is the rollback target, so label
			// entries are skipped.
			foreach(IVSSVersion version in Item.get_Versions(flag))
			{
				if (version.Label==string.Empty)
					numVersions++;
				if (numVersions==2)
				{
					v=version;
					break;
				}
			}
			// Also reached when the loop ends early without a second unlabeled version, leaving v
			// null.
			if(numVersions < 2)
				throw new ApplicationException("There is no rollback version available. (VSS has only one version in it)");

			string local=LocalFilePath;
			IVSSItem vv=Item.get_Version(v.VersionNumber);
			// Overwrites the local working file with the older version.
			vv.Get(ref local, flag);			
		}

	}
}
