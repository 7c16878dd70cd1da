/*
 * Calls the web methods of UploadFile.asmx over SOAP 1.1 on a SharePointStandIn. xUnit builds one
 * class instance per test, so each test gets its own and Dispose removes it. Soap builds the
 * envelope in the service namespace and returns the text of the method's Result element. Security
 * reads the .spsecurity file kept in each folder, one entry per line, and joins it into one line.
 * The tests check results both through the service's answers and through these files on disk.
 */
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
    /// Calls UploadFile.asmx over SOAP on a copy of the SharePoint stand-in.
    /// </summary>
    public class UploadFileTests : IDisposable
    {
        /// <summary>
        /// Namespace of every element in the call and the answer; it also begins the SOAPAction
        /// header.
        /// </summary>
        const string Ns = "http://sharepoint.microsoft.com/samples/";
        readonly SharePointStandIn sharePoint = new SharePointStandIn();
        readonly string root, url;

        public UploadFileTests()
        {
            root = sharePoint.Root;
            url = sharePoint.Url;
        }

        public void Dispose()
        {
            sharePoint.Dispose();
        }

        /// <summary>Calls a web method with (name, value) pairs and returns its result text.</summary>
        string Soap(string method, params string[] parameters)
        {
            XElement call = new XElement(XName.Get(method, Ns));
            // parameters alternate name and value, so ("fileName", "Quote.txt") becomes a fileName
            // element holding Quote.txt. An odd count throws IndexOutOfRangeException on the last
            // name.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                call.Add(new XElement(XName.Get(parameters[i], Ns), parameters[i + 1]));
            }
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            WebClient client = new WebClient();
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            // The namespace followed by the method name, wrapped in quotes, as SOAP 1.1 expects.
            client.Headers["SOAPAction"] = "\"" + Ns + method + "\"";
            string answer = client.UploadString(url + "/_vti_bin/UploadFile.asmx", new XElement(soap + "Envelope", new XElement(soap + "Body", call)).ToString());
            // Walks Envelope, Body, the Response element and then the Result element. A method
            // with no Result element, such as CheckIn, yields null; a missing Body or Response
            // element throws NullReferenceException.
            XElement result = XDocument.Parse(answer).Root.Element(soap + "Body").Element(XName.Get(method + "Response", Ns)).Element(XName.Get(method + "Result", Ns));
            return result == null ? null : result.Value;
        }

        string Security(string folder)
        {
            // Trims, then turns line breaks into spaces, so the lines "Owners=Full Control" and
            // "Members=Contribute" become "Owners=Full Control Members=Contribute".
            return File.ReadAllText(Path.Combine(root, folder, ".spsecurity")).Trim().Replace(Environment.NewLine, " ");
        }

        [Fact]
        public void AnswersOverSoapFromTheStandInsData()
        {
            Assert.Equal("1.3.0.0", Soap("WebServiceVersion"));

            Assert.Equal("True", Soap("Initiate", "inCompleteURL", url + "/Documents/Accounts", "inNTAccountOrCrmGUID", @"DEMO\crmservice"));
            // After Initiate, the folder lists the given account with Full Control as its only
            // entry.
            Assert.Equal(@"DEMO\crmservice=Full Control", Security("Documents/Accounts"));

            string created = Soap("UploadDocument", "fileName", "Quote.txt", "fileContents", Convert.ToBase64String(Encoding.UTF8.GetBytes("Quote 4711")),
                "targetFolder", "Documents/Accounts", "ItemName", "Title", "ItemValue", "Quote 4711", "Overwrite", "false");
            // The answer begins with the ItemValue, then " created ". With an empty ItemValue, as
            // in the next call, it begins with " created ".
            Assert.StartsWith("Quote 4711 created ", created);
            Assert.Equal("Quote 4711", File.ReadAllText(Path.Combine(root, "Documents", "Accounts", "Quote.txt")));
            Assert.StartsWith(" created ", Soap("UploadDocument", "fileName", "Note.txt", "fileContents", Convert.ToBase64String(Encoding.UTF8.GetBytes("Note")),
                "targetFolder", "Documents/Accounts", "ItemName", "", "ItemValue", "", "Overwrite", "false"));

            // CheckOut returns the file's content in base64.
            Assert.Equal("Quote 4711", Encoding.UTF8.GetString(Convert.FromBase64String(Soap("CheckOut", "fileUrl", "Documents/Accounts/Quote.txt"))));
            Assert.Equal("LongTerm", Soap("GetCheckOutStatus", "fileUrl", "Documents/Accounts/Quote.txt"));
            Soap("CheckIn", "fileUrl", "Documents/Accounts/Quote.txt", "comments", "reviewed");
            Assert.Equal("None", Soap("GetCheckOutStatus", "fileUrl", "Documents/Accounts/Quote.txt"));
        }

        [Fact]
        public void RemoveSecurityTakesOneRoleOfOneUserFromAnInheritingFolderOrLibrary()
        {
            // The library's roles, joined in the one-line form that Security returns.
            string roles = @"Owners=Full Control Members=Contribute Visitors=Read";
            // Removing a role from an account not listed still answers true, and the library keeps
            // exactly these three roles.
            Assert.Equal("true", Soap("RemoveSecurity", "inCompleteURL", url + "/Documents", "inNTAccountOrCrmGUID", @"DEMO\administrator", "inPermission", "Full Control"));
            Assert.Equal(roles, Security("Documents"));
            // The user's entry is added after the three roles; the roles it holds follow the
            // equals sign.
            roles += @" DEMO\jdoe=";
            Assert.Equal("true", Soap("GrantRead", "inCompleteURL", url + "/Documents", "inNTAccountOrCrmGUID", @"DEMO\jdoe"));
            Assert.Equal("true", Soap("GrantContribute", "inCompleteURL", url + "/Documents", "inNTAccountOrCrmGUID", @"DEMO\jdoe"));
            // Removing Read on the Accounts folder leaves that folder with Contribute only, while
            // the library above keeps Read;Contribute.
            Assert.Equal("true", Soap("RemoveSecurity", "inCompleteURL", url + "/Documents/Accounts", "inNTAccountOrCrmGUID", @"DEMO\jdoe", "inPermission", "Read"));
            Assert.Equal(roles + "Contribute", Security("Documents/Accounts"));
            Assert.Equal(roles + "Read;Contribute", Security("Documents"));
        }

        [Fact]
        public void InitiateDocumentLibraryLeavesTheGivenUsersOwnRolesToTheLibrary()
        {
            // Gives the user Read on the site root before the call.
            File.AppendAllText(Path.Combine(root, ".spsecurity"), @"DEMO\jdoe=Read" + Environment.NewLine);
            Assert.Equal("True", Soap("InitiateDocumentLibrary", "inCompleteURL", url + "/Documents", "inNTAccountOrCrmGUID", @"DEMO\jdoe"));
            // The library keeps the user's Read and adds Full Control after it, joined with a
            // semicolon.
            Assert.Equal(@"DEMO\jdoe=Read;Full Control", Security("Documents"));
        }
    }
}
