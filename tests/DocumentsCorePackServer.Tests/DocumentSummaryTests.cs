/*
 * Exercises the Document Summary pages in the WebApp fixture shared by the class. Records made
 * through app.Create and settings written through app.Settings feed the page's tree of related
 * records. The test first checks the real page's bootstrap redirect, licence error and missing-id
 * message. It then writes Tree.aspx, which reuses DocumentSummary.aspx's markup under a new
 * directive and, through reflection, sets strServerUrl and fills relationsTree from
 * GetEntityNodes. PostBack replays the ASP.NET form with its view state, so node expansion, the
 * show-empty checkbox and refresh can be driven over HTTP in one cookie session.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Xrm.Sdk;
using Tests;
using Xunit;

namespace DocumentsCorePackServer.Tests
{
    /// <summary>
    /// The Document Summary of an account with contacts and a task, its setting as the config tool writes it.
    /// </summary>
    public class DocumentSummaryTests : IClassFixture<WebApp>
    {
        /// <summary>
        /// Activities are related through an activityparty whose partyid is the parent record; the
        /// [GUID] token marks where that record's id goes.
        /// </summary>
        const string Activity = "<link-entity name='activityparty' from='activityid' to='activityid'><filter type='and'><condition attribute='partyid' operator='eq' value='[GUID]'/></filter></link-entity>";
        // Page_Load's work behind the licence check, done by a page of the same markup: the tree of GetEntityNodes.
        const string Tree = @"<%@ Page Language=""C#"" Inherits=""DocumentsCorePackServer.DocumentSummary.DocumentSummary"" AutoEventWireup=""false"" %>
<script runat=""server"">
    protected override void OnLoad(EventArgs e)
    {
        System.Reflection.BindingFlags own = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        Session[""ORGNAME""] = Request.QueryString[""orgname""];
        typeof(DocumentsCorePackServer.DocumentSummary.DocumentSummary).GetField(""strServerUrl"", own).SetValue(this, Request.QueryString[""crmServerUrl""]);
        if (!IsPostBack) relationsTree.Nodes.AddRange((Infragistics.WebUI.UltraWebNavigator.Nodes)typeof(DocumentsCorePackServer.DocumentSummary.DocumentSummary)
            .GetMethod(""GetEntityNodes"", own).Invoke(this, new object[] { Request.QueryString[""typename""], Request.QueryString[""id""] }));
        DataBind();
    }
</script>
";
        readonly WebApp app;

        public DocumentSummaryTests(WebApp app)
        {
            this.app = app;
        }

        [Fact]
        public void TheTreeShowsTheRelatedRecordsWithCountsAndLoadsThemOnDemandBehindTheLicenceCheck()
        {
            // One account with two contacts and a task linked through an activity party, and no
            // opportunities.
            Guid account = app.Create("account", "name", "Contoso");
            Guid maria = app.Create("contact", "fullname", "Maria Weber", "parentcustomerid", new EntityReference("account", account));
            app.Create("contact", "fullname", "Jan Berger", "parentcustomerid", new EntityReference("account", account));
            Guid task = app.Create("task", "subject", "Send the offer");
            app.Create("activityparty", "activityid", new EntityReference("task", task), "partyid", new EntityReference("account", account));
            // The account's summary relates contacts by parentcustomerid, opportunities by
            // customerid, and tasks through their parties (null lookup).
            app.Settings.SetValue("DocumentSummaryaccount", "<DocumentSummary Name='account' DisplayName='Account' DisplayCollectionName='Accounts' ObjectTypeCode='1' PrimaryField='name' PrimaryKey='accountid'>"
                + Related("contact", "Contacts", 2, "fullname", "contactid", "parentcustomerid") + Related("opportunity", "Opportunities", 3, "name", "opportunityid", "customerid")
                + Related("task", "Tasks", 4212, "subject", "activityid", null) + "</DocumentSummary>");
            app.Settings.SetValue("DocumentSummarycontact", "<DocumentSummary Name='contact'>" + Related("opportunity", "Opportunities", 3, "name", "opportunityid", "customerid") + "</DocumentSummary>");
            // While this is true, record links point to the File Explorer page, as the first
            // expansion shows.
            app.Settings.SetValue("UseFXforDocuments", "true");
            // The same query string is used for every request; its crmServerUrl reappears in the
            // record and icon URLs asserted below.
            string query = "orgname=dcp&crmServerUrl=http://127.0.0.1:1/dcp&typename=account&id=" + account;

            // the page sends the browser to the bootstrapper, then ends on the licence result; without an id on its error
            Assert.Contains("/documentsummary/documentsummary.aspx?" + query + "&&bootStrap=ok'", app.Request("/DocumentSummary/DocumentSummary.aspx?" + query, new CookieContainer()));
            // With bootStrap=ok the page moves on to the licence check, which fails and renders
            // the error heading.
            Assert.Contains("<h3>DocumentsCorePack: LicenseError</h3>", app.Request("/DocumentSummary/DocumentSummary.aspx?" + query + "&bootStrap=ok", new CookieContainer()));
            // Without an id, the page reports the missing query string instead.
            Assert.Contains("<p>QueryString missing: typename/id</p>", app.Request("/DocumentSummary/DocumentSummary.aspx?orgname=dcp&crmServerUrl=x&typename=account", new CookieContainer()));

            // Splitting at the first newline drops DocumentSummary.aspx's directive line, so
            // Tree's directive and script replace it above the same markup.
            File.WriteAllText(Path.Combine(app.Folder, "DocumentSummary", "Tree.aspx"), Tree + File.ReadAllText(Path.Combine(app.Folder, "DocumentSummary", "DocumentSummary.aspx")).Split(new[] { '\n' }, 2)[1]);
            // One cookie container for the GET and every postback keeps the ASP.NET session that
            // holds ORGNAME.
            CookieContainer session = new CookieContainer();
            string url = "/DocumentSummary/Tree.aspx?" + query + "&bootStrap=ok";
            string page = app.Request(url, session);
            // Only relations with records are shown, each with its count; opportunities have none
            // and stay hidden.
            Assert.Contains("<span title=\"Contacts\">Contacts (2)</span>", page);
            Assert.Contains("<span title=\"Tasks\">Tasks (1)</span>", page);
            Assert.DoesNotContain("Opportunities", page);
            Assert.Contains("<iframe name=\"docFrame\" id=\"docFrame\" src=\"CenterText.aspx\"", page);

            // expanding a node posts back and lists its records, linked in docFrame to the File Explorer or SharePoint page
            page = PostBack(url, session, page, "__EVENTTARGET=relationsTree&__EVENTARGUMENT=0");
            // The node key holds datanode, type code 2, the upper-case braced id, the record URL
            // with its braces encoded as %7B/%7D, and finally expandable, because contact has its
            // own summary.
            Assert.Contains("data-key=\"datanode|2|{" + maria.ToString().ToUpper() + "}|http://127.0.0.1:1/dcp/main.aspx?etc=2&amp;id=%7B" + maria + "%7D&amp;pagetype=entityrecord|expandable\"", page);
            Assert.Contains("<a title=\"Maria Weber\" href=\"../FileExplorer/FileExplorer.aspx?typename=contact&amp;id={" + maria.ToString().ToUpper()
                + "}&amp;IsPolaris=False&amp;orgname=dcp&amp;crmServerUrl=http%3a%2f%2f127.0.0.1%3a1%2fdcp\" target=\"docFrame\"", page);
            // The settings are changed between postbacks, and the next expansion already links to
            // the SharePoint page, so the choice is read when a node expands.
            app.Settings.SetValue("UseFXforDocuments", "false");
            app.Settings.SetValue("UseSPSforDocuments", "true");
            page = PostBack(url, session, page, "__EVENTTARGET=relationsTree&__EVENTARGUMENT=1");
            Assert.Contains("<a title=\"Send the offer\" href=\"../SharePoint/SharepointLink.aspx?typename=task&amp;id={" + task.ToString().ToUpper() + "}", page);
            // a record whose entity has its own summary expands to that, here to none but an empty one
            page = PostBack(url, session, page, "__EVENTTARGET=relationsTree&__EVENTARGUMENT=0_0");
            Assert.Contains("<img src=\"http://127.0.0.1:1/dcp/WebResources/alvoria_dcp_icon_ballon16x16\"", page);
            Assert.Contains("<span title=\"This record has no related entities\" style=\"color:gray;\">", page);

            // "show empty" and refresh build the tree again
            page = PostBack(url, session, page, "__EVENTTARGET=cbxShowEmpty&cbxShowEmpty=on");
            // Show empty rebuilds the tree: Opportunities appears with 0 and the contacts expanded
            // before are gone.
            Assert.Contains("<span title=\"Opportunities\">Opportunities (0)</span>", page);
            Assert.DoesNotContain("Maria Weber", page);
            app.Create("contact", "fullname", "Eva Roth", "parentcustomerid", new EntityReference("account", account));
            // The image button posts its click coordinates; the checkbox is sent again because a
            // browser omits unchecked boxes, which would turn show-empty off.
            page = PostBack(url, session, page, "cbxShowEmpty=on&ibtnRefresh.x=1&ibtnRefresh.y=1");
            // The contact added just before the refresh is now counted.
            Assert.Contains("Contacts (3)", page);
        }

        /// <summary>
        /// An Entity of the summary as the config tool builds it: the related records through the lookup, or for an
        /// activity through its parties, and their count.
        /// </summary>
        static string Related(string entity, string collection, int typeCode, string field, string key, string lookup)
        {
            // A null lookup marks an activity, filtered through Activity's party link; any other
            // relation is an or-filter on its lookup.
            string filter = lookup == null ? Activity : "<filter type='or'><condition attribute='" + lookup + "' operator='eq' value='[GUID]' /></filter>";
            // DataFetch lists each related record's primary field and key, and CountFetch counts
            // the keys under the alias "count"; both use the same filter.
            return "<Entity Name='" + entity + "' DisplayName='" + entity + "' DisplayCollectionName='" + collection + "' ObjectTypeCode='" + typeCode + "' PrimaryField='" + field + "' PrimaryKey='" + key + "'>"
                + "<DataFetch><![CDATA[<fetch mapping='logical' distinct='true'><entity name='" + entity + "'><attribute name='" + field + "' /><attribute name='" + key + "' />" + filter + "</entity></fetch>]]></DataFetch>"
                + "<CountFetch><![CDATA[<fetch mapping='logical' aggregate='true'><entity name='" + entity + "'><attribute name='" + key + "' aggregate='count' alias='count' />" + filter + "</entity></fetch>]]></CountFetch></Entity>";
        }

        /// <summary>
        /// Posts the form of the page back as the browser does, with its hidden fields and the fields given.
        /// </summary>
        string PostBack(string url, CookieContainer session, string page, string fields)
        {
            // Only __VIEWSTATE and __EVENTVALIDATION are carried over, which the page needs back
            // to restore the tree and accept the posted event.
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__VIEWSTATE|__EVENTVALIDATION)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                // URL-encoding is needed because view state is base64 and may contain "+", "/" and
                // "=".
                fields += "&" + hidden.Groups[1].Value + "=" + HttpUtility.UrlEncode(hidden.Groups[2].Value);
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(app.Url + url);
            request.CookieContainer = session;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // ASCII is enough because the given fields are plain ASCII and the hidden values were
            // URL-encoded.
            byte[] body = Encoding.ASCII.GetBytes(fields);
            request.GetRequestStream().Write(body, 0, body.Length);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
