// Test helper: the web app (004) served from a copy of its folder by host/aspnet-host.sh on free ports, its
// appSetting CrmServerUrl pointing at a CRM stand-in that holds the product's settings record (Settings). A test
// project links this file, CrmStandIn.cs and AspNetHost.cs, and references the web app and stubs/CrmServer.
using System;
using System.IO;
using System.Net;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;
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
            AspNetHost.Run("cp", "-a \"" + AspNetHost.Repository + "/004_DocumentsCorePackServer/src/DocumentsCorePackServer\" app", dir);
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
            AspNetHost.Run(Path.Combine(AspNetHost.Repository, "host", "aspnet-host.sh"), "stop web", dir);
            Directory.Delete(dir, true);
            Crm.Dispose();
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
}
