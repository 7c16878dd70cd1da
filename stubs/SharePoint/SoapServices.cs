// Stand-in for SharePoint's SiteData, Webs and Sites web services (_vti_bin/SiteData.asmx, Webs.asmx, Sites.asmx), which
// cannot be had here: the members the config tool calls, answered from the stand-in's tree for the web of the
// request's URL.
using System.Collections.Generic;
using System.IO;
using System.Web.Services;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.SoapServer
{
    [WebService(Namespace = SiteData.Namespace)]
    public class SiteData : WebService
    {
        public const string Namespace = "http://schemas.microsoft.com/sharepoint/soap/";

        /// <summary>
        /// The document libraries of the web: id, title, and the server-relative URL of their default view.
        /// </summary>
        [WebMethod]
        public uint GetListCollection(out _sList[] vLists)
        {
            SPWeb web = SPControl.GetContextWeb(Context);
            List<_sList> lists = new List<_sList>();
            foreach (string dir in Directory.GetDirectories(web.Path))
            {
                if (File.Exists(Path.Combine(dir, ".splist")))
                {
                    _sList list = new _sList();
                    list.InternalName = SPStore.IdOf(dir).ToString("B").ToUpper();
                    list.Title = Path.GetFileName(dir);
                    list.BaseType = "DocumentLibrary";
                    list.DefaultViewUrl = web.ServerRelativeUrl.TrimEnd('/') + "/" + list.Title + "/Forms/AllItems.aspx";
                    lists.Add(list);
                }
            }
            vLists = lists.ToArray();
            return 0;
        }

        /// <summary>
        /// The folders and files in a folder of the web, their URLs relative to the web ("Documents/Accounts").
        /// </summary>
        [WebMethod]
        public uint EnumerateFolder(string strFolderUrl, out _sFPUrl[] vUrls)
        {
            List<_sFPUrl> urls = new List<_sFPUrl>();
            foreach (string entry in Directory.GetFileSystemEntries(SPControl.GetContextWeb(Context).Resolve(strFolderUrl)))
            {
                if (!Path.GetFileName(entry).StartsWith(".") && !SPStore.IsWeb(entry))
                {
                    _sFPUrl url = new _sFPUrl();
                    url.Url = strFolderUrl.Trim('/') + "/" + Path.GetFileName(entry);
                    url.IsFolder = Directory.Exists(entry);
                    urls.Add(url);
                }
            }
            vUrls = urls.ToArray();
            return 0;
        }

        /// <summary>
        /// The web's metadata (its language); the sub-webs, lists, roles and users it also gives are not kept here.
        /// </summary>
        [WebMethod]
        public uint GetWeb(out _sWebMetadata sWebMetadata, out _sWebWithTime[] vWebs, out _sListWithTime[] vLists, out _sFPUrl[] vFPUrls, out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups)
        {
            sWebMetadata = new _sWebMetadata();
            sWebMetadata.Language = SPControl.GetContextWeb(Context).Language;
            vWebs = null;
            vLists = null;
            vFPUrls = null;
            strRoles = null;
            vRolesUsers = null;
            vRolesGroups = null;
            return 0;
        }
    }

    public class _sList
    {
        public string InternalName;
        public string Title;
        public string BaseType;
        public string DefaultViewUrl;
    }

    public class _sFPUrl
    {
        public string Url;
        public bool IsFolder;
    }

    public class _sWebMetadata
    {
        public uint Language;
    }

    public class _sWebWithTime
    {
    }

    public class _sListWithTime
    {
    }

    [WebService(Namespace = SiteData.Namespace)]
    public class Webs : WebService
    {
        /// <summary>
        /// Every web of the site, the root first: a Webs element with a Web element (Title, absolute Url) for each.
        /// </summary>
        [WebMethod]
        public XmlNode GetAllSubWebCollection()
        {
            XmlElement webs = new XmlDocument().CreateElement("Webs", SiteData.Namespace);
            AddWebs(webs, SPStore.Root, Context.Request.Url.GetLeftPart(System.UriPartial.Authority));
            return webs;
        }

        private static void AddWebs(XmlElement webs, string dir, string server)
        {
            if (dir == SPStore.Root || SPStore.IsWeb(dir))
            {
                SPWeb web = new SPWeb(dir);
                XmlElement element = webs.OwnerDocument.CreateElement("Web", SiteData.Namespace);
                element.SetAttribute("Title", web.Title);
                element.SetAttribute("Url", (server + web.ServerRelativeUrl).TrimEnd('/'));
                webs.AppendChild(element);
            }
            foreach (string sub in Directory.GetDirectories(dir))
            {
                if (!Path.GetFileName(sub).StartsWith("."))
                {
                    AddWebs(webs, sub, server);
                }
            }
        }
    }

    [WebService(Namespace = SiteData.Namespace)]
    public class Sites : WebService
    {
        /// <summary>
        /// The web templates (".sptemplates/&lt;name&gt;" in the root) of the language: a template's own ".spweb" gives its
        /// Title and Language (1033 where it names none).
        /// </summary>
        [WebMethod]
        public uint GetSiteTemplates(uint LCID, out Template[] TemplateList)
        {
            List<Template> templates = new List<Template>();
            foreach (string dir in Directory.GetDirectories(Path.Combine(SPStore.Root, ".sptemplates")))
            {
                SPWeb web = new SPWeb(dir);
                if (web.Language == LCID)
                {
                    Template template = new Template();
                    template.Name = Path.GetFileName(dir);
                    template.Title = web.Title;
                    templates.Add(template);
                }
            }
            TemplateList = templates.ToArray();
            return 0;
        }
    }

    public class Template
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Title;
    }
}
