// Test helper: the web app served from a copy of its folder by host/aspnet-host.sh on free ports, its
// appSetting CrmServerUrl pointing at a CRM stand-in that holds the product's settings record (Settings); and a
// request in a session for the web app's code called in the tests' process (InSession, CountScript). A test project links this
// file, CrmStandIn.cs and AspNetHost.cs, and references the web app and stubs/CrmServer.
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;
using DocumentsCorePackServer.DocumentSummary;
using DocumentsCorePackServer.LineItemCount;
using Microsoft.Xrm.Sdk;

namespace Tests
{
    public sealed class WebApp : IDisposable
    {
        public readonly CrmStandIn Crm = new CrmStandIn();
        public readonly ManagedConnection Connection = new ManagedConnection();
        public readonly SettingsEntity Settings;
        public readonly string Url;
        readonly string dir = Path.Combine(Path.GetTempPath(), "webapp-" + Guid.NewGuid().ToString("N"));

        public WebApp()
        {
            Connection.InitParameters = new InitParameters { CrmServerUrl = Crm.Url, OrganisationName = Crm.Organization };
            Entity record = new Entity("alvoria_belmetix_settings");
            record["alvoria_name"] = "DocumentsCorePack";
            record["alvoria_producttype"] = "server";
            Connection.CrmCommunicator.Create(record);
            Settings = SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Server, Connection, false, false);

            Directory.CreateDirectory(dir);
            AspNetHost.Run("cp", "-a \"" + AspNetHost.Repository + "/DocumentsCorePackServer\" app", dir);
            string config = Path.Combine(dir, "app", "Web.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:5555", Crm.Url));
            int http = AspNetHost.FreePort(), fastcgi = AspNetHost.FreePort();
            Url = "http://127.0.0.1:" + http;
            AspNetHost.Run(Path.Combine(AspNetHost.Repository, "host", "aspnet-host.sh"), "start web " + http + " " + fastcgi + " /:app", dir);
        }

        /// <summary>
        /// The copy of the web app's folder that is served.
        /// </summary>
        public string Folder
        {
            get { return Path.Combine(dir, "app"); }
        }

        public void Dispose()
        {
            ServicePointManager.FindServicePoint(new Uri(Url)).CloseConnectionGroup(null);
            AspNetHost.Run(Path.Combine(AspNetHost.Repository, "host", "aspnet-host.sh"), "stop web", dir);
            Directory.Delete(dir, true);
            Crm.Dispose();
        }

        /// <summary>
        /// Creates a record of the entity with the (attribute, value) pairs in the stand-in.
        /// </summary>
        public Guid Create(string entity, params object[] attributes)
        {
            Entity record = new Entity(entity);
            for (int i = 0; i < attributes.Length; i += 2)
            {
                record[(string)attributes[i]] = attributes[i + 1];
            }
            return Connection.CrmCommunicator.Create(record);
        }

        /// <summary>
        /// GETs the page (following redirects), or POSTs the JSON body, in the session of the cookies.
        /// </summary>
        public string Request(string path, CookieContainer cookies, string json = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.CookieContainer = cookies;
            if (json != null)
            {
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                using (StreamWriter body = new StreamWriter(request.GetRequestStream()))
                {
                    body.Write(json);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A request of the path, with a session, as the current one in the tests' process; gives its output.
        /// </summary>
        public static StringWriter InSession(string path)
        {
            StringWriter output = new StringWriter();
            // the application's virtual path, as the ASP.NET host sets it: Mono's web.config reading needs it
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new HttpRequest(path, "http://127.0.0.1" + path, ""), new HttpResponse(output));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return output;
        }

        /// <summary>
        /// The counts of IFrameSubItemCount behind its licence check for the account, in a request of the organization's
        /// session, from the LineItemCountXML of its settings.
        /// </summary>
        public static string CountScript(string organization, Guid account)
        {
            InSession("/DocumentSummary/IFrameSubItemCount.aspx");
            HttpContext.Current.Session["ORGNAME"] = organization;
            AbstractEntityAssociater.LineItemCountXML = new XmlDocument();
            AbstractEntityAssociater.LineItemCountXML.LoadXml(DocumentsCorePackServer.Controller.Instance.f_GetWebConfigEntry("LineItemCountXML"));
            return IFrameSubItemCount.CountScript("account", "1", account.ToString("B"), null);
        }
    }
}
