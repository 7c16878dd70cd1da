// Stand-in for the Microsoft.SharePoint object model (see SPSite.cs). This file: document libraries (folders with a
// ".splist" file naming their columns, one a line), folders, files and their items (".<file>.spitem": column values
// and check-out state).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPListCollection
    {
        private SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        /// <summary>The library whose folder has this name; throws when there is none.</summary>
        public SPList this[string strListName]
        {
            get
            {
                string dir = Path.Combine(web.Path, strListName);
                if (!File.Exists(Path.Combine(dir, ".splist")))
                {
                    throw new ArgumentException("List '" + strListName + "' does not exist at this site.");
                }
                return new SPDocumentLibrary(dir);
            }
        }
    }

    public class SPList : SPSecurableObject
    {
        internal SPList(string dir) : base(dir)
        {
        }

        public SPFieldCollection Fields
        {
            get { return new SPFieldCollection(Path); }
        }

        /// <summary>
        /// The body is empty in this stub. In SharePoint, Update commits changes to the list. Here
        /// a column takes effect as soon as SPFieldCollection.Add appends it to the ".splist" file.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>The library holding a folder or file, or null.</summary>
        internal static string Of(string path)
        {
            string root = SPStore.Root;
            for (string dir = System.IO.Path.GetDirectoryName(path); dir.Length >= root.Length && !SPStore.IsWeb(dir); dir = System.IO.Path.GetDirectoryName(dir))
            {
                if (File.Exists(System.IO.Path.Combine(dir, ".splist")))
                {
                    return dir;
                }
            }
            return null;
        }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(string dir) : base(dir)
        {
        }
    }

    /// <summary>
    /// This stub has only Text, while SharePoint's SPFieldType has many more field types.
    /// </summary>
    public enum SPFieldType
    {
        Text
    }

    /// <summary>A library's columns: "Title" and the names in its ".splist".</summary>
    public class SPFieldCollection
    {
        private string file;

        internal SPFieldCollection(string listDir)
        {
            file = Path.Combine(listDir, ".splist");
        }

        internal bool Contains(string name)
        {
            return name == "Title" || SPStore.ReadLines(file).Contains(name);
        }

        /// <summary>
        /// The type and bRequired arguments are ignored here, and the display name is returned
        /// unchanged. SharePoint returns the new field's internal name, which can differ from its
        /// display name.
        /// </summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            if (Contains(strDisplayName))
            {
                throw new SPException("A duplicate field name \"" + strDisplayName + "\" was found.");
            }
            File.AppendAllText(file, strDisplayName + Environment.NewLine);
            return strDisplayName;
        }
    }

    public class SPFolder
    {
        private SPWeb web;
        private string path;

        internal SPFolder(SPWeb web, string path)
        {
            this.web = web;
            this.path = path;
        }

        public bool Exists
        {
            get { return Directory.Exists(path); }
        }

        public string Name
        {
            get { return Path.GetFileName(path); }
        }

        /// <summary>The folder's item; null for a library's root folder and folders outside libraries.</summary>
        public SPListItem Item
        {
            get { return SPList.Of(path) == null ? null : new SPListItem(web, path); }
        }

        public SPWeb ParentWeb
        {
            get { return web; }
        }

        public Guid UniqueId
        {
            get { return SPStore.IdOf(path); }
        }

        public Guid ContainingDocumentLibrary
        {
            get { return SPList.Of(path) == null ? Guid.Empty : SPStore.IdOf(SPList.Of(path)); }
        }

        public SPFolderCollection SubFolders
        {
            get { return new SPFolderCollection(web, path); }
        }

        public SPFileCollection Files
        {
            get { return new SPFileCollection(web, path); }
        }

        public SPAudit Audit
        {
            get { return new SPAudit(); }
        }

        /// <summary>
        /// The body is empty in this stub. In SharePoint, Update saves the folder's changed
        /// properties. Here MoveTo has already moved the directory on disk.
        /// </summary>
        public void Update()
        {
        }

        public void MoveTo(string strNewUrl)
        {
            string target = web.Resolve(strNewUrl);
            Directory.Move(path, target);
            path = target;
        }
    }

    /// <summary>The sub-folders of a folder or web: its folders that are neither webs nor metadata.</summary>
    public class SPFolderCollection : IEnumerable
    {
        private List<SPFolder> folders = new List<SPFolder>();

        internal SPFolderCollection(SPWeb web, string dir)
        {
            foreach (string sub in Directory.GetDirectories(dir))
            {
                if (!Path.GetFileName(sub).StartsWith(".") && !SPStore.IsWeb(sub))
                {
                    folders.Add(new SPFolder(web, sub));
                }
            }
        }

        public SPFolder this[string urlOfFolder]
        {
            get
            {
                SPFolder folder = folders.Find(delegate(SPFolder f) { return f.Name == urlOfFolder; });
                if (folder == null)
                {
                    throw new ArgumentException("Folder " + urlOfFolder + " does not exist.");
                }
                return folder;
            }
        }

        public int Count
        {
            get { return folders.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return folders.GetEnumerator();
        }
    }

    public class SPFileCollection
    {
        private SPWeb web;
        private string dir;

        internal SPFileCollection(SPWeb web, string dir)
        {
            this.web = web;
            this.dir = dir;
        }

        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            string path = Path.Combine(dir, urlOfFile);
            if (!Directory.Exists(dir))
            {
                throw new SPException("The folder " + dir.Substring(SPStore.Root.Length) + " does not exist.");
            }
            if (File.Exists(path) && !overwrite)
            {
                throw new SPException("A file with the name " + urlOfFile + " already exists.");
            }
            File.WriteAllBytes(path, file);
            return new SPFile(web, path);
        }
    }

    public class SPFile
    {
        private SPWeb web;
        private string path;
        private SPListItem item;

        internal SPFile(SPWeb web, string path)
        {
            this.web = web;
            this.path = path;
        }

        /// <summary>
        /// This stub has only None and LongTerm. SharePoint's SPCheckOutStatus also has ShortTerm
        /// and LongTermOffline, so any other status read from an item's file makes Enum.Parse
        /// throw.
        /// </summary>
        public enum SPCheckOutStatus
        {
            None,
            LongTerm
        }

        public bool Exists
        {
            get { return File.Exists(path); }
        }

        public SPListItem Item
        {
            get
            {
                if (item == null)
                {
                    item = new SPListItem(web, path);
                }
                return item;
            }
        }

        /// <summary>The "Title" column, empty when not set.</summary>
        public string Title
        {
            get { return Convert.ToString(Item["Title"]); }
        }

        public DateTime TimeCreated
        {
            get { return File.GetCreationTime(path); }
        }

        public SPCheckOutStatus CheckOutStatus
        {
            get
            {
                string status;
                Item.Values.TryGetValue("CheckOutStatus", out status);
                return status == null ? SPCheckOutStatus.None : (SPCheckOutStatus)Enum.Parse(typeof(SPCheckOutStatus), status);
            }
        }

        public void CheckOut()
        {
            if (CheckOutStatus != SPCheckOutStatus.None)
            {
                throw new SPException("The file " + Path.GetFileName(path) + " is checked out.");
            }
            SetCheckOut(SPCheckOutStatus.LongTerm);
        }

        public void CheckIn(string checkinComment)
        {
            Item.Values["CheckInComment"] = checkinComment;
            UndoCheckOut();
        }

        public void UndoCheckOut()
        {
            if (CheckOutStatus == SPCheckOutStatus.None)
            {
                throw new SPException("The file " + Path.GetFileName(path) + " is not checked out.");
            }
            SetCheckOut(SPCheckOutStatus.None);
        }

        private void SetCheckOut(SPCheckOutStatus status)
        {
            Item.Values["CheckOutStatus"] = status.ToString();
            Item.Update();
        }

        public byte[] OpenBinary()
        {
            return File.ReadAllBytes(path);
        }
    }

    public class SPListItem : SPSecurableObject
    {
        internal Dictionary<string, string> Values;

        internal SPListItem(SPWeb web, string path) : base(path)
        {
            Web = web;
            Values = SPStore.ReadProperties(SPStore.Sidecar(path, "spitem"));
        }

        public SPWeb Web { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        /// <summary>A column value; setting one the library does not have throws, as SharePoint does.</summary>
        public object this[string fieldName]
        {
            get
            {
                string value;
                Values.TryGetValue(fieldName, out value);
                return value;
            }
            set
            {
                string list = SPList.Of(Path);
                if (list == null || !new SPFieldCollection(list).Contains(fieldName))
                {
                    throw new ArgumentException("Value does not fall within the expected range: no column " + fieldName + ".");
                }
                Values[fieldName] = Convert.ToString(value);
            }
        }

        public void Update()
        {
            SPStore.WriteProperties(SPStore.Sidecar(Path, "spitem"), Values);
        }
    }

    /// <summary>
    /// This stub has only None, while SharePoint's SPAuditMaskType has many more audit flags.
    /// </summary>
    public enum SPAuditMaskType
    {
        None
    }

    /// <summary>The stand-in audits nothing.</summary>
    public class SPAudit
    {
        public SPAuditMaskType AuditFlags
        {
            get { return SPAuditMaskType.None; }
        }
    }
}
