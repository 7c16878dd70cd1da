// Stand-in for the Microsoft.SharePoint object model, which cannot be had here: only the members that MOSSUpload
// (UploadFile.cs, SPSecurity.cs) calls, working on a folder tree on disk (layout in README, "SharePoint stand-in").
// This file: the store on disk, sites, webs, the context web and SPException.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The folder tree behind the stand-in. Its root (appSettings "SharePointRoot", relative to the application
    /// folder) is the top-level web. Metadata lives in files whose names start with a dot.
    /// </summary>
    internal static class SPStore
    {
        internal static string Root
        {
            get
            {
                string root = ConfigurationManager.AppSettings["SharePointRoot"];
                if (string.IsNullOrEmpty(root))
                {
                    throw new SPException("The appSetting SharePointRoot is not set.");
                }
                root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, root));
                if (!Directory.Exists(root))
                {
                    throw new FileNotFoundException("The SharePoint root " + root + " does not exist.");
                }
                return root;
            }
        }

        /// <summary>The metadata file of a folder (inside it) or of a file (beside it): ".ext" or ".name.ext".</summary>
        internal static string Sidecar(string path, string ext)
        {
            if (Directory.Exists(path))
            {
                return Path.Combine(path, "." + ext);
            }
            return Path.Combine(Path.GetDirectoryName(path), "." + Path.GetFileName(path) + "." + ext);
        }

        internal static List<string> ReadLines(string file)
        {
            List<string> lines = new List<string>();
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    if (line.Trim().Length > 0)
                    {
                        lines.Add(line.Trim());
                    }
                }
            }
            return lines;
        }

        /// <summary>"key=value" lines, keys without case.</summary>
        internal static Dictionary<string, string> ReadProperties(string file)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in ReadLines(file))
            {
                int idx = line.IndexOf('=');
                properties[line.Substring(0, idx)] = line.Substring(idx + 1);
            }
            return properties;
        }

        internal static void WriteProperties(string file, Dictionary<string, string> properties)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in properties)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(file, lines.ToArray());
        }

        internal static bool IsWeb(string dir)
        {
            return File.Exists(Path.Combine(dir, ".spweb"));
        }

        internal static Guid IdOf(string path)
        {
            return new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(path)));
        }
    }

    public class SPException : ExternalException
    {
        public SPException(string message) : base(message)
        {
        }
    }

    public class SPSite : IDisposable
    {
        private string serverRelativeUrl;

        /// <summary>Any http(s) URL of this server; other text throws, as SharePoint does.</summary>
        public SPSite(string requestUrl)
        {
            serverRelativeUrl = Uri.UnescapeDataString(new Uri(requestUrl).AbsolutePath);
        }

        /// <summary>The web closest to the URL: the deepest folder along its path that is a web.</summary>
        public SPWeb OpenWeb()
        {
            string dir = SPStore.Root;
            string web = dir;
            foreach (string part in serverRelativeUrl.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                dir = Path.Combine(dir, part);
                if (SPStore.IsWeb(dir))
                {
                    web = dir;
                }
            }
            return new SPWeb(web) { Site = this };
        }

        /// <summary>Nothing to release: the stand-in keeps no handle open.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A web: a folder with a ".spweb" file (Title, Description, Language, Template); the root is always one.</summary>
    public class SPWeb : SPSecurableObject, IDisposable
    {
        internal SPWeb(string dir) : base(dir)
        {
        }

        /// <summary>The site that opened the web.</summary>
        public SPSite Site { get; internal set; }

        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>The web's ".spweb" Title, else its folder's name.</summary>
        public string Title
        {
            get
            {
                string title;
                return SPStore.ReadProperties(System.IO.Path.Combine(Path, ".spweb")).TryGetValue("Title", out title) ? title : System.IO.Path.GetFileName(Path);
            }
        }

        /// <summary>"/" for the root, else "/" and the web's path below it.</summary>
        public string ServerRelativeUrl
        {
            get { return "/" + Path.Substring(SPStore.Root.Length).Replace('\\', '/').Trim('/'); }
        }

        public uint Language
        {
            get
            {
                string lcid;
                if (!SPStore.ReadProperties(System.IO.Path.Combine(Path, ".spweb")).TryGetValue("Language", out lcid))
                {
                    lcid = "1033";
                }
                return Convert.ToUInt32(lcid);
            }
        }

        public SPListCollection Lists
        {
            get { return new SPListCollection(this); }
        }

        public SPFolderCollection Folders
        {
            get { return new SPFolderCollection(this, Path); }
        }

        public SPWebCollection Webs
        {
            get { return new SPWebCollection(this); }
        }

        public SPRoleDefinitionCollection RoleDefinitions
        {
            get { return new SPRoleDefinitionCollection(); }
        }

        /// <summary>The users of the site collection (".spusers" in the root, one login a line).</summary>
        public SPUserCollection SiteUsers
        {
            get { return new SPUserCollection(); }
        }

        public SPUserCollection Users
        {
            get { return new SPUserCollection(); }
        }

        /// <summary>The groups of the site collection (".spgroups" in the root, one name a line).</summary>
        public SPGroupCollection Groups
        {
            get { return new SPGroupCollection(); }
        }

        public SPFile GetFile(string strUrl)
        {
            return new SPFile(this, Resolve(strUrl));
        }

        public SPFolder GetFolder(string strUrl)
        {
            return new SPFolder(this, Resolve(strUrl));
        }

        public void Update()
        {
        }

        /// <summary>Nothing to release: the stand-in keeps no handle open.</summary>
        public void Dispose()
        {
        }

        /// <summary>A full, server-relative ("/...") or web-relative URL to its path on disk.</summary>
        internal string Resolve(string url)
        {
            if (url.Contains("://"))
            {
                url = new Uri(url).AbsolutePath;
            }
            url = Uri.UnescapeDataString(url);
            return System.IO.Path.Combine(url.StartsWith("/") ? SPStore.Root : Path, url.Trim('/'));
        }
    }

    public class SPWebCollection
    {
        private SPWeb parent;

        internal SPWebCollection(SPWeb parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Creates a sub-web from the template folder ".sptemplates/&lt;template&gt;" of the root, whose tree
        /// (libraries, folders, files) is copied into the new web.
        /// </summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            string template = Path.Combine(Path.Combine(SPStore.Root, ".sptemplates"), strWebTemplate);
            string dir = parent.Resolve(strWebUrl);
            if (!Directory.Exists(template))
            {
                throw new SPException("The web template " + strWebTemplate + " does not exist.");
            }
            if (SPStore.IsWeb(dir) || (Directory.Exists(dir) && !bConvertIfThere))
            {
                throw new SPException("The web site address \"" + strWebUrl + "\" is already in use.");
            }
            Directory.CreateDirectory(dir);
            foreach (string sub in Directory.GetDirectories(template, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dir + sub.Substring(template.Length));
            }
            foreach (string file in Directory.GetFiles(template, "*", SearchOption.AllDirectories))
            {
                if (!File.Exists(dir + file.Substring(template.Length)))
                {
                    File.Copy(file, dir + file.Substring(template.Length));
                }
            }
            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties["Title"] = strTitle;
            properties["Description"] = strDescription;
            properties["Language"] = nLCID.ToString();
            properties["Template"] = strWebTemplate;
            SPStore.WriteProperties(Path.Combine(dir, ".spweb"), properties);
            SPWeb web = new SPWeb(dir);
            if (useUniquePermissions)
            {
                web.BreakRoleInheritance(true);
            }
            return web;
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class SPControl
    {
        /// <summary>The web of the request's URL as the client sent it (the host routes "&lt;web&gt;/_vti_bin/..." to
        /// "/_vti_bin/..."), with "/_vti_bin/..." cut off.</summary>
        public static SPWeb GetContextWeb(HttpContext context)
        {
            string url = context.Request.Url.GetLeftPart(UriPartial.Authority) + context.Request.RawUrl.Split('?')[0];
            int idx = url.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase);
            return new SPSite(idx < 0 ? url : url.Substring(0, idx)).OpenWeb();
        }
    }
}
