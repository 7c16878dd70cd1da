using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Tests;
using Xunit;

namespace MOSSUpload.Tests
{
    /// <summary>
    /// Serves a copy of the SharePoint stand-in (isapi and root) with host/aspnet-host.sh on free ports, lays the
    /// service's files into its ISAPI folder as DraraRix installs them, and calls UploadFile.asmx over SOAP.
    /// </summary>
    public class UploadFileTests : IDisposable
    {
        const string Ns = "http://sharepoint.microsoft.com/samples/";
        readonly string repository = AspNetHost.Repository, dir, root, url;

        public UploadFileTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "mossupload-" + Guid.NewGuid().ToString("N"));
            root = Path.Combine(dir, "root");
            Directory.CreateDirectory(dir);
            AspNetHost.Run("cp", "-a \"" + repository + "/stubs/SharePoint/isapi\" \"" + repository + "/stubs/SharePoint/root\" \"" + repository + "/001_DraraRix/ressources/.\" \"" + dir + "\"", dir);
            AspNetHost.Run("mv", "UploadFile.asmx UploadFiledisco.aspx UploadFilewsdl.aspx isapi", dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MOSSUpload.dll"), Path.Combine(dir, "isapi", "bin", "MOSSUpload.dll"));
            int http = AspNetHost.FreePort(), fastcgi = AspNetHost.FreePort();
            url = "http://127.0.0.1:" + http;
            AspNetHost.Run(Path.Combine(repository, "host", "aspnet-host.sh"), "start sharepoint " + http + " " + fastcgi + " /:root,/_vti_bin:isapi", dir);
        }

        public void Dispose()
        {
            AspNetHost.Run(Path.Combine(repository, "host", "aspnet-host.sh"), "stop sharepoint", dir);
            Directory.Delete(dir, true);
        }

        /// <summary>Calls a web method with (name, value) pairs and returns its result text.</summary>
        string Soap(string method, params string[] parameters)
        {
            XElement call = new XElement(XName.Get(method, Ns));
            for (int i = 0; i < parameters.Length; i += 2)
            {
                call.Add(new XElement(XName.Get(parameters[i], Ns), parameters[i + 1]));
            }
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            WebClient client = new WebClient();
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            client.Headers["SOAPAction"] = "\"" + Ns + method + "\"";
            string answer = client.UploadString(url + "/_vti_bin/UploadFile.asmx", new XElement(soap + "Envelope", new XElement(soap + "Body", call)).ToString());
            XElement result = XDocument.Parse(answer).Root.Element(soap + "Body").Element(XName.Get(method + "Response", Ns)).Element(XName.Get(method + "Result", Ns));
            return result == null ? null : result.Value;
        }

        string Security(string folder)
        {
            return File.ReadAllText(Path.Combine(root, folder, ".spsecurity")).Trim().Replace(Environment.NewLine, " ");
        }

        [Fact]
        public void AnswersOverSoapFromTheStandInsData()
        {
            Assert.Equal("1.3.0.0", Soap("WebServiceVersion"));

            Assert.Equal("True", Soap("Initiate", "inCompleteURL", url + "/Documents/Accounts", "inNTAccountOrCrmGUID", @"DEMO\crmservice"));
            Assert.Equal(@"DEMO\crmservice=Full Control", Security("Documents/Accounts"));

            string created = Soap("UploadDocument", "fileName", "Quote.txt", "fileContents", Convert.ToBase64String(Encoding.UTF8.GetBytes("Quote 4711")),
                "targetFolder", "Documents/Accounts", "ItemName", "Title", "ItemValue", "Quote 4711", "Overwrite", "false");
            Assert.StartsWith("Quote 4711 created ", created);
            Assert.Equal("Quote 4711", File.ReadAllText(Path.Combine(root, "Documents", "Accounts", "Quote.txt")));

            Assert.Equal("Quote 4711", Encoding.UTF8.GetString(Convert.FromBase64String(Soap("CheckOut", "fileUrl", "Documents/Accounts/Quote.txt"))));
            Assert.Equal("LongTerm", Soap("GetCheckOutStatus", "fileUrl", "Documents/Accounts/Quote.txt"));
            Soap("CheckIn", "fileUrl", "Documents/Accounts/Quote.txt", "comments", "reviewed");
            Assert.Equal("None", Soap("GetCheckOutStatus", "fileUrl", "Documents/Accounts/Quote.txt"));
        }

        [Fact]
        public void RemoveSecurityTakesOneRoleOfOneUserFromAnInheritingFolder()
        {
            string roles = @"Owners=Full Control Members=Contribute Visitors=Read DEMO\administrator=Full Control DEMO\jdoe=";
            Assert.Equal("true", Soap("GrantRead", "inCompleteURL", url + "/Documents", "inNTAccountOrCrmGUID", @"DEMO\jdoe"));
            Assert.Equal("true", Soap("GrantContribute", "inCompleteURL", url + "/Documents", "inNTAccountOrCrmGUID", @"DEMO\jdoe"));
            Assert.Equal("true", Soap("RemoveSecurity", "inCompleteURL", url + "/Documents/Accounts", "inNTAccountOrCrmGUID", @"DEMO\jdoe", "inPermission", "Read"));
            Assert.Equal(roles + "Contribute", Security("Documents/Accounts"));
            Assert.Equal(roles + "Read;Contribute", Security("Documents"));
        }
    }
}
