/*
 * Checks the navigation counts that IFrameSubItemCount.aspx computes for an account. Each test
 * creates records through the shared WebApp fixture and writes NavigationItems as XML of inner
 * fetches. It then reduces the count script with Counts to "name (n)" pairs and compares those
 * with the expected numbers. The constructor puts a contacts summary with a DataFetch and a
 * CountFetch into LineItemCountXML; the contact count of 2 matches that CountFetch. Inner and
 * Fetch build the fetch XML with [GUID] where the record's id goes. CountScript runs the counting
 * directly, because the page response ends at its licence alert.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using ALVORIA.CrmDataProvider;
using Microsoft.Xrm.Sdk;
using Tests;
using Xunit;

namespace DocumentsCorePackServer.Tests
{
    /// <summary>
    /// The counts on an account's form navigation (IFrameSubItemCount) against a CRM stand-in, with the
    /// settings NavigationItems and LineItemCountXML as the config tool's LineItemCount tool writes them.
    /// </summary>
    public class LineItemCountTests : IClassFixture<WebApp>
    {
        /// <summary>
        /// Both fetches keep only contacts whose parentcustomerid equals [GUID], so contacts of any
        /// other account never count.
        /// </summary>
        const string ContactsOfAccount = "<DocumentSummary Name='account' DisplayName='Account' DisplayCollectionName='Accounts' ObjectTypeCode='1' PrimaryField='name' PrimaryKey='accountid'>"
            + "<Entity Name='contact' DisplayName='Contact' DisplayCollectionName='Contacts' ObjectTypeCode='2' PrimaryField='fullname' PrimaryKey='contactid'>"
            + "<DataFetch><![CDATA[<fetch mapping='logical' distinct='true'><entity name='contact'><attribute name='fullname' /><attribute name='contactid' />"
            + "<filter type='or'><condition attribute='parentcustomerid' operator='eq' value='[GUID]' /></filter></entity></fetch>]]></DataFetch>"
            + "<CountFetch><![CDATA[<fetch mapping='logical' aggregate='true'><entity name='contact'><attribute name='contactid' aggregate='count' alias='count' />"
            + "<filter type='or'><condition attribute='parentcustomerid' operator='eq' value='[GUID]' /></filter></entity></fetch>]]></CountFetch></Entity></DocumentSummary>";
        readonly WebApp app;

        public LineItemCountTests(WebApp app)
        {
            this.app = app;
            // The fixture is shared by every test of the class, so this setting is written again,
            // unchanged, before each test.
            app.Settings.SetValue("LineItemCountXML", "<LineItemCount>" + ContactsOfAccount + "</LineItemCount>");
        }

        [Fact]
        public void ThePageEndsOnItsLicenceAlertBehindWhichEachNavigationItemGetsItsCountWithoutDuplicates()
        {
            // Two contacts belong to this account and one to a second account, so navContacts must
            // show 2, not 3.
            Guid account = app.Create("account", "name", "Contoso");
            app.Create("contact", "parentcustomerid", new EntityReference("account", account));
            app.Create("contact", "parentcustomerid", new EntityReference("account", account));
            app.Create("contact", "parentcustomerid", new EntityReference("account", app.Create("account", "name", "Fabrikam")));
            // One pass with state 0 and two with state 1 give navActivities one task and one phone
            // call, and navActivityHistory two of each.
            foreach (int state in new[] { 0, 1, 1 })
            {
                app.Create("task", "statecode", new OptionSetValue(state), "regardingobjectid", new EntityReference("account", account));
                // a phone call of the account is found by its regarding and by its party
                Guid call = app.Create("phonecall", "statecode", new OptionSetValue(state), "regardingobjectid", new EntityReference("account", account));
                // This activityparty row makes the same phone call match the party fetch too. It
                // must still count once, so the history shows 2 tasks + 2 calls = 4, not 6, and
                // the activities show 2.
                app.Create("activityparty", "activityid", new EntityReference("phonecall", call), "partyid", new EntityReference("account", account));
            }
            // Every inner node carries type '1', which matches the account's ObjectTypeCode in the
            // summary above.
            app.Settings.SetValue("NavigationItems", "<navItems><navContacts><contact /></navContacts>"
                + "<navActivities>" + Inner("1", Fetch("task", "regardingobjectid", 0) + Fetch("phonecall", "regardingobjectid", 0) + Fetch("phonecall", "party", 0)) + "</navActivities>"
                + "<navActivityHistory>" + Inner("1", Fetch("task", "regardingobjectid", 1) + Fetch("phonecall", "regardingobjectid", 1) + Fetch("phonecall", "party", 1)) + "</navActivityHistory></navItems>");

            // The id is formatted with braces ("B"). The same cookie session carries both
            // requests: the first one serves the bootstrapper, and only the second one, with
            // bootStrap=ok, reaches the page itself.
            string page = "/DocumentSummary/IFrameSubItemCount.aspx?orgname=dcp&crmServerUrl=http://127.0.0.1:1/dcp&typename=account&type=1&id=" + account.ToString("B");
            CookieContainer session = new CookieContainer();
            Assert.Contains("PageMethods.ParseDeviceName", app.Request(page, session));
            // Without a licence key the page ends on this alert just before </form>.
            Assert.Contains("<script type=\"text/javascript\">//<![CDATA[\nalert('License error in Documents Core Pack Add-On! No license installed');//]]></script>\n</form>",
                app.Request(page + "&bootStrap=ok", session));

            string script = CountScript(account);
            // The first statement must be the contacts' one, in exactly the text that the Counts
            // pattern expects.
            Assert.StartsWith(" var hello = parent.document.getElementById('navContacts');  if (hello != null)  hello.childNodes[1].firstChild.data = hello.childNodes[1].firstChild.data + ' (2)'; ", script);
            // The order is that of the generated script, not of the NavigationItems XML, where
            // navActivities comes before navActivityHistory.
            Assert.Equal("navContacts (2) navActivityHistory (4) navActivities (2) ", Counts(script));
        }

        [Fact]
        public void ARecordFoundByMoreThanOneFetchCountsOnceAndOpenActivitiesAreNoHistory()
        {
            Guid account = app.Create("account", "name", "Contoso");
            // one opportunity of the account is its customer's and its parent account's, one only its customer's
            app.Create("opportunity", "customerid", new EntityReference("account", account), "parentaccountid", new EntityReference("account", account));
            // navOpportunities and navDeals hold the same inner nodes in opposite order, and both
            // expect 2: the first opportunity is found by both type '1' fetches but counts once.
            app.Create("opportunity", "customerid", new EntityReference("account", account));
            // the history's fetch finds the open task as well
            app.Create("task", "statecode", new OptionSetValue(0), "regardingobjectid", new EntityReference("account", account));
            app.Create("task", "statecode", new OptionSetValue(1), "regardingobjectid", new EntityReference("account", account));
            // The email matches by its regarding and, through this activityparty row, by its
            // party; its navigation item still shows 1.
            Guid email = app.Create("email", "statecode", new OptionSetValue(1), "regardingobjectid", new EntityReference("account", account));
            app.Create("activityparty", "activityid", new EntityReference("email", email), "partyid", new EntityReference("account", account));
            app.Settings.SetValue("NavigationItems", "<navItems><navOpportunities>" + Inner("1", Fetch("opportunity", "customerid", -1) + Fetch("opportunity", "parentaccountid", -1))
                + Inner("2", Fetch("opportunity", "customerid", -1)) + "</navOpportunities>"
                + "<navDeals>" + Inner("2", Fetch("opportunity", "customerid", -1)) + Inner("1", Fetch("opportunity", "customerid", -1) + Fetch("opportunity", "parentaccountid", -1)) + "</navDeals>"
                + "<navActivities>" + Inner("1", Fetch("task", "regardingobjectid", 0)) + "</navActivities>"
                + "<navActivityHistory>" + Inner("1", Fetch("task", "regardingobjectid", -1)) + "</navActivityHistory>"
                + "<alvoria_emailsignaturelink>" + Inner("1", Fetch("email", "regardingobjectid", 1) + Fetch("email", "party", 1)) + "</alvoria_emailsignaturelink></navItems>");

            // Of the two tasks, only the state 1 one is counted in navActivityHistory, while
            // navActivities counts the state 0 one.
            Assert.Equal("navOpportunities (2) navDeals (2) navActivityHistory (1) alvoria_emailsignaturelink (1) navActivities (1) ", Counts(CountScript(account)));
        }

        /// <summary>
        /// The page's counting behind its licence check, in a request of the session's organization.
        /// </summary>
        string CountScript(Guid account)
        {
            // The static count runs on the ManagedConnection singleton, so it first gets the
            // fixture connection's InitParameters.
            ManagedConnection.Instance.InitParameters = app.Connection.InitParameters;
            return WebApp.CountScript(app.Crm.Organization, account);
        }

        static string Counts(string script)
        {
            // Each generated statement becomes "id (n) ". For example, the navContacts statement
            // turns into "navContacts (2) ". The lazy .*? stops at the first "+ ' (n)'; ", so
            // neighbouring statements are not merged. Text that does not match is left as it is,
            // and the equality assertion then fails on it.
            return Regex.Replace(script, @" var hello = parent\.document\.getElementById\('(\w+)'\);.*?\+ ' (\(\d+\))'; ", "$1 $2 ");
        }

        /// <summary>
        /// Inner nodes for the record type code, one per fetch.
        /// </summary>
        static string Inner(string type, string fetches)
        {
            // Replace acts on every occurrence, so each concatenated fetch gets its own
            // CDATA-wrapped inner node; two fetches give two <inner type='…'> elements.
            return fetches.Replace("<fetch", "<inner type='" + type + "'><![CDATA[<fetch").Replace("</fetch>", "</fetch>]]></inner>");
        }

        /// <summary>
        /// The ids of an entity's records that refer to the record by the attribute (or, "party", are an
        /// activity it is a party of), in the state given (-1: any).
        /// </summary>
        static string Fetch(string entity, string attribute, int state)
        {
            // Opportunities are fetched by opportunityid; every other entity used here is an
            // activity and uses activityid.
            string id = entity == "opportunity" ? "opportunityid" : "activityid";
            // With "party", the entity filter closes at once and a link-entity on activityparty
            // (activityid to activityid) filters partyid on [GUID]. With state -1 as well, the
            // entity filter stays empty. Example: Fetch("task", "regardingobjectid", 0) gives one
            // filter with statecode eq 0 and regardingobjectid eq [GUID].
            return "<fetch mapping='logical'><entity name='" + entity + "'><attribute name='" + id + "' /><filter type='and'>"
                + (state < 0 ? "" : "<condition attribute='statecode' operator='eq' value='" + state + "' />")
                + (attribute == "party" ? "</filter><link-entity name='activityparty' from='activityid' to='activityid'><filter type='and'>" : "")
                + "<condition attribute='" + (attribute == "party" ? "partyid" : attribute) + "' operator='eq' value='[GUID]' /></filter>"
                + (attribute == "party" ? "</link-entity>" : "") + "</entity></fetch>";
        }
    }
}
