using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;
using DocumentsCorePackServer;
using Microsoft.Xrm.Sdk;
using Tests;
using Xunit;

namespace DocumentsCorePackServer.Tests
{
    /// <summary>
    /// A copy of the web app's folder served by host/aspnet-host.sh on free ports, its CrmServerUrl set to a
    /// CRM stand-in that holds the product's settings (IsSolrotra on, Language de).
    /// </summary>
    public sealed class WebApp : IDisposable
    {
        public readonly CrmStandIn Crm = new CrmStandIn();
        public readonly string Url;
        readonly string repository, dir;

        public WebApp()
        {
            ManagedConnection connection = new ManagedConnection();
            connection.InitParameters = new InitParameters { CrmServerUrl = Crm.Url, OrganisationName = Crm.Organization };
            Entity record = new Entity("alvoria_belmetix_settings");
            record["alvoria_name"] = "DocumentsCorePack";
            record["alvoria_producttype"] = "server";
            connection.CrmCommunicator.Create(record);
            SettingsEntity settings = SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Server, connection, false, false);
            settings.SetValue("IsSolrotra", "true");
            settings.SetValue("Language", "de");

            repository = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repository, "host", "aspnet-host.sh")))
            {
                repository = Path.GetDirectoryName(repository.TrimEnd('/'));
            }
            dir = Path.Combine(Path.GetTempPath(), "webapp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Run("cp", "-a \"" + repository + "/004_DocumentsCorePackServer/src/DocumentsCorePackServer\" app");
            string config = Path.Combine(dir, "app", "web.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:5555", Crm.Url));
            int http = FreePort(), fastcgi = FreePort();
            Url = "http://127.0.0.1:" + http;
            Run(Path.Combine(repository, "host", "aspnet-host.sh"), "start web " + http + " " + fastcgi + " /:app");
        }

        public void Dispose()
        {
            Run(Path.Combine(repository, "host", "aspnet-host.sh"), "stop web");
            Directory.Delete(dir, true);
            Crm.Dispose();
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Run(string command, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(command, arguments);
            psi.UseShellExecute = false;
            psi.WorkingDirectory = dir;
            psi.EnvironmentVariables["ASPNET_HOST_STATE"] = Path.Combine(dir, "state");
            Process p = Process.Start(psi);
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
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
    }

    public class WebAppTests : IClassFixture<WebApp>
    {
        const string Record = "orgname=dcp&crmServerUrl=http://127.0.0.1:1/dcp&typename=account&id=%7B0A1B%7D";
        readonly WebApp app;

        public WebAppTests(WebApp app)
        {
            this.app = app;
        }

        [Fact]
        public void ShowFXShowsTheFolderWithTranslatedLabelsAndHidesUploadUnderSolrotra()
        {
            string page = app.Request("/FileExplorer/ShowFX.aspx?" + Record + "&url=%5C%5Cfiles%5Cdcp%5CContoso", new CookieContainer());
            Assert.Contains("<iframe id=\"fxIFrame\" style=\"width: 100%; height: 100%; border: 0\" src=\"file:///\\\\files\\dcp\\Contoso\">", page);
            Assert.Contains("_type = 'account'; _id = '{0A1B}'; _orgname = 'dcp';", page);
            Assert.Contains("<span id=\"lblOpen\">Im Explorer öffnen</span>", page);
            Assert.Contains("<td id=\"uploadDocumentTd\" style=\"white-space: nowrap;display:none;\">", page);
            Assert.Contains("src=\"http://127.0.0.1:1/dcp/WebResources/alvoria_dcp_icon_folder16x16\"", page);

            // without orgname Page_Load returns before its labels and scripts
            page = app.Request("/FileExplorer/ShowFX.aspx?crmServerUrl=http://127.0.0.1:1/dcp&url=x", new CookieContainer());
            Assert.Contains("<span id=\"lblOpen\"></span>", page);
            Assert.DoesNotContain("iframeSrc =", page);

            // without crmServerUrl Render sends the user to error.aspx, which shows the description
            page = app.Request("/FileExplorer/ShowFX.aspx?orgname=dcp&url=x", new CookieContainer());
            Assert.Contains("<p>QueryString missing: crmServerName</p>", page);
        }

        [Fact]
        public void CenterTextShowsItsMessageInTheLanguageOfTheSessionsOrganization()
        {
            CookieContainer session = new CookieContainer();
            Assert.Contains("<span id=\"lbMessage\">Select a record in the tree to see the documents of the record</span>",
                app.Request("/DocumentSummary/CenterText.aspx", session));
            app.Request("/FileExplorer/ShowFX.aspx?" + Record, session);
            Assert.Contains("<span id=\"lbMessage\">Wählen Sie einen Datensatz im Baum, um seine Dokumente zu sehen</span>",
                app.Request("/DocumentSummary/CenterText.aspx", session));
        }

        [Fact]
        public void TheBootstrapperTakesTheDeviceNameAndSendsTheUserBack()
        {
            CookieContainer session = new CookieContainer();
            string page = app.Request("/BootStrap/PerDeviceBootStrap.aspx?" + Record + "&bootStrapStart&controllerName=DocumentsCorePackServer.Controller"
                + "&instanceAccessor=Instance&propertyClientIDResult=ClientNameFromBootStrapper&redirectUrl=/FileExplorer/ShowFX.aspx&bootStrapEnd", session);
            Assert.Contains("window.location.href = '" + app.Url + "/FileExplorer/ShowFX.aspx?" + Record.Replace("%7B0A1B%7D", "{0A1B}") + "&&bootStrap=ok'", page);
            Assert.Contains("PageMethods.ParseDeviceName(deviceName(), back, back);", page);
            Assert.Equal("{\"d\":null}", app.Request("/BootStrap/PerDeviceBootStrap.aspx/ParseDeviceName", session, "{\"inDeviceName\":\"PC-17\"}"));

            // the page method sets the device name on the controller the session names
            InSession("/BootStrap/PerDeviceBootStrap.aspx");
            HttpContext.Current.Session["controllerName"] = "DocumentsCorePackServer.Controller";
            HttpContext.Current.Session["instanceAccessor"] = "Instance";
            HttpContext.Current.Session["propertyClientIDResult"] = "ClientNameFromBootStrapper";
            PerDeviceBootStrap.ParseDeviceName("PC-17");
            Assert.Equal("PC-17", Controller.Instance.ClientNameFromBootStrapper);
        }

        [Fact]
        public void TheLicenseResultPageShowsTheResultThePageKeptInTheSession()
        {
            Assert.Contains("No license result.", app.Request("/nolicense.licresp", new CookieContainer()));

            StringWriter output = InSession("/nolicense.licresp");
            HttpContext.Current.Session["lrat"] = new ManagedConnection().CheckLicense(eProduct.DocLocPrevCrm6, Assembly.GetExecutingAssembly(), null);
            new LicenseResponseHandler().ProcessRequest(HttpContext.Current);
            Assert.Contains("<h3>DocLocPrevCrm6: LicenseError</h3><p>No license installed</p><p>User access: Denied</p>", output.ToString());
        }

        static StringWriter InSession(string path)
        {
            StringWriter output = new StringWriter();
            HttpContext.Current = new HttpContext(new HttpRequest(path, "http://127.0.0.1" + path, ""), new HttpResponse(output));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return output;
        }
    }
}
