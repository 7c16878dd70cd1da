/*
 * Drives pages and handlers of the web app through the shared WebApp fixture. HTTP requests share
 * a CookieContainer to keep a session across calls. WebApp.InSession sets up HttpContext.Current,
 * so page methods and handlers can be called directly with session entries set by hand. The
 * constructor turns IsSolrotra on and sets Language to de; the German labels and the hidden upload
 * cell asserted below depend on both. The tests cover ShowFX's rendering and query checks,
 * CenterText's language per session, the device-name bootstrap, and how licence results are
 * computed, kept and shown.
 */
using System.IO;
using System.Net;
using System.Reflection;
using System.Web;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Tests;
using Xunit;

namespace DocumentsCorePackServer.Tests
{
    /// <summary>
    /// The web app served against a CRM stand-in whose settings have IsSolrotra on and Language de.
    /// </summary>
    public class WebAppTests : IClassFixture<WebApp>
    {
        /// <summary>
        /// The id is URL-encoded here; the pages show it decoded as {0A1B}.
        /// </summary>
        const string Record = "orgname=dcp&crmServerUrl=http://127.0.0.1:1/dcp&typename=account&id=%7B0A1B%7D";
        readonly WebApp app;

        public WebAppTests(WebApp app)
        {
            this.app = app;
            // These settings are written again before every test of the class, because the fixture
            // is shared.
            app.Settings.SetValue("IsSolrotra", "true");
            app.Settings.SetValue("Language", "de");
        }

        [Fact]
        public void ShowFXShowsTheFolderWithTranslatedLabelsAndHidesUploadUnderSolrotra()
        {
            string page = app.Request("/FileExplorer/ShowFX.aspx?" + Record + "&url=%5C%5Cfiles%5Cdcp%5CContoso", new CookieContainer());
            Assert.Contains("<iframe id=\"fxIFrame\" style=\"width: 100%; height: 100%; border: 0\" src=\"file:///\\\\files\\dcp\\Contoso\">", page);
            Assert.Contains("_type = 'account'; _id = '{0A1B}'; _orgname = 'dcp';", page);
            Assert.Contains("<span id=\"lblOpen\">Im Explorer öffnen</span>", page);
            // The upload cell is rendered but hidden with display:none while IsSolrotra is on.
            Assert.Contains("<td id=\"uploadDocumentTd\" style=\"white-space: nowrap;display:none;\">", page);
            // The icon address is built from crmServerUrl plus the WebResources path.
            Assert.Contains("src=\"http://127.0.0.1:1/dcp/WebResources/alvoria_dcp_icon_folder16x16\"", page);

            // an apostrophe in the query stays inside the script's strings and the image addresses
            page = app.Request("/FileExplorer/ShowFX.aspx?orgname=dcp&crmServerUrl=http://127.0.0.1:1/o'neil&typename=o'neil&id=%7B0A1B%7D&url=x", new CookieContainer());
            Assert.Contains("var crmServerUrl = 'http://127.0.0.1:1/o\\u0027neil';", page);
            Assert.Contains("_type = 'o\\u0027neil';", page);
            Assert.Contains("src=\"http://127.0.0.1:1/o&#39;neil/WebResources/alvoria_dcp_icon_folder16x16\"", page);

            // without orgname Page_Load returns before its labels and scripts
            page = app.Request("/FileExplorer/ShowFX.aspx?crmServerUrl=http://127.0.0.1:1/dcp&url=x", new CookieContainer());
            // The label span is still rendered, but empty, and no iframe address is assigned.
            Assert.Contains("<span id=\"lblOpen\"></span>", page);
            Assert.DoesNotContain("iframeSrc =", page);

            // without crmServerUrl Render sends the user to error.aspx, which shows the description
            page = app.Request("/FileExplorer/ShowFX.aspx?orgname=dcp&url=x", new CookieContainer());
            Assert.Contains("<p>QueryString missing: crmServerName</p>", page);
        }

        [Fact]
        public void CenterTextShowsItsMessageInTheLanguageOfTheSessionsOrganization()
        {
            // A fresh session has no organization yet, so the message is English. The ShowFX
            // request with Record then gives the session the organization dcp, whose Language de
            // yields the German text.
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
            // The session keeps controllerName, instanceAccessor and propertyClientIDResult from
            // this request, as the direct call below shows by setting the same keys.
            string page = app.Request("/BootStrap/PerDeviceBootStrap.aspx?" + Record + "&bootStrapStart&controllerName=DocumentsCorePackServer.Controller"
                + "&instanceAccessor=Instance&propertyClientIDResult=ClientNameFromBootStrapper&redirectUrl=/FileExplorer/ShowFX.aspx&bootStrapEnd", session);
            // The return address is app.Url plus redirectUrl plus the original query with the id
            // decoded, followed by a second ampersand and bootStrap=ok.
            Assert.Contains("window.location.href = '" + app.Url + "/FileExplorer/ShowFX.aspx?" + Record.Replace("%7B0A1B%7D", "{0A1B}") + "&&bootStrap=ok'", page);
            Assert.Contains("PageMethods.ParseDeviceName(deviceName(), back, back);", page);
            // A page method without a return value answers the JSON post with {"d":null}.
            Assert.Equal("{\"d\":null}", app.Request("/BootStrap/PerDeviceBootStrap.aspx/ParseDeviceName", session, "{\"inDeviceName\":\"PC-17\"}"));

            // the page method sets the device name on the controller the session names
            WebApp.InSession("/BootStrap/PerDeviceBootStrap.aspx");
            HttpContext.Current.Session["controllerName"] = "DocumentsCorePackServer.Controller";
            HttpContext.Current.Session["instanceAccessor"] = "Instance";
            HttpContext.Current.Session["propertyClientIDResult"] = "ClientNameFromBootStrapper";
            PerDeviceBootStrap.ParseDeviceName("PC-17");
            // The name lands on the property named by propertyClientIDResult, of the object
            // returned by the static member named by instanceAccessor.
            Assert.Equal("PC-17", Controller.Instance.ClientNameFromBootStrapper);

            // and to no other type the session names
            HttpContext.Current.Session["controllerName"] = typeof(Device).AssemblyQualifiedName;
            HttpContext.Current.Session["propertyClientIDResult"] = "Name";
            PerDeviceBootStrap.ParseDeviceName("PC-18");
            // The name is not set on a type other than the controller, even though Device has the
            // same members.
            Assert.Null(Device.Instance.Name);
        }

        /// <summary>
        /// Has a static Instance and a settable string property, like the controller, so the
        /// refusal can only come from the type name.
        /// </summary>
        public class Device
        {
            public static Device Instance { get; } = new Device();
            public string Name { get; set; }
        }

        [Fact]
        public void TheStoredKeyIsCheckedAndRefusedAsEveryPageTestsIt()
        {
            // Deleting the key first makes the result independent of other tests sharing the
            // fixture.
            app.Settings.DeleteValue("licensekeyV2011");
            ManagedConnection connection = app.Connection;
            LicenseResult none = connection.CheckLicense(eProduct.DocumentsCorePack, Assembly.GetExecutingAssembly());
            Assert.Equal("No license installed", none.LicenseMessage);
            app.Settings.SetValue("licensekeyV2011", "AAAA-BBBB-CCCC");
            // The connection keeps its first result, so a key stored afterwards changes nothing
            // until ResetLicense.
            Assert.Same(none, connection.CheckLicense(eProduct.DocumentsCorePack, Assembly.GetExecutingAssembly()));

            connection.ResetLicense();
            LicenseResult key = connection.CheckLicense(eProduct.DocumentsCorePack, Assembly.GetExecutingAssembly());
            // After the reset the stored key is read but cannot be decrypted. The request info
            // echoes the key and names the organization dcp as the required business unit.
            Assert.Equal("License could not be decrypted", key.LicenseMessage);
            Assert.Equal("AAAA-BBBB-CCCC", key.LicenseRequestInfo.LicenseKey);
            Assert.Equal("dcp", key.LicenseRequestInfo.RequiredLicensedBU);
            foreach (LicenseResult result in new[] { none, key })
            {
                // DocumentSummary and SharepointLink refuse on Invalid or Denied, IFrameSubItemCount alerts on LicenseError.
                Assert.Equal(LicenseResult.eUserAccessStatus.Denied, result.UserAccessState);
                // A missing key and an undecryptable key end in the same access and licence
                // states.
                Assert.Equal(LicenseResult.eLicenseStates.LicenseError, result.LicenseState);
            }
        }

        [Fact]
        public void TheLicenseResultPageShowsTheResultThePageKeptInTheSession()
        {
            // A fresh session holds no result, so the handler says so.
            Assert.Contains("No license result.", app.Request("/nolicense.licresp", new CookieContainer()));

            StringWriter output = WebApp.InSession("/nolicense.licresp");
            // The handler reads session key lrat; here the result comes from a new
            // ManagedConnection checking DocLocPrevCrm6, with null as its third argument.
            HttpContext.Current.Session["lrat"] = new ManagedConnection().CheckLicense(eProduct.DocLocPrevCrm6, Assembly.GetExecutingAssembly(), null);
            new LicenseResponseHandler().ProcessRequest(HttpContext.Current);
            // The output shows the product and licence state as a heading, then the message and
            // the user access state.
            Assert.Contains("<h3>DocLocPrevCrm6: LicenseError</h3><p>No license installed</p><p>User access: Denied</p>", output.ToString());
        }
    }
}
