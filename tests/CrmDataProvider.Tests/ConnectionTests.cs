/*
 * Drives the ManagedConnection returned by GetManagedConnection against a CrmStandIn that each
 * test instance starts itself. The constructor points the connection's InitParameters at that
 * instance's Url and Organization, and Dispose stops it, so every test has its own server behind
 * the same connection call. The tests check three things: settings written through SettingsEntity
 * become key records that can be read back by case-insensitive name or wildcard and found by a
 * linked query; Fetch returns resultset XML that a DataSet can read; and a reset after the server
 * is gone reports failure through OnRaiseMessage.
 */
using System;
using System.Data;
using System.IO;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Tests;
using Xunit;

namespace CrmDataProvider.Tests
{
    /// <summary>
    /// ManagedConnection is one per process, so these tests run one after the other.
    /// </summary>
    [Collection("Logging")]
    public class ConnectionTests : IDisposable
    {
        readonly CrmStandIn crm = new CrmStandIn();
        readonly ManagedConnection connection = ManagedConnection.GetManagedConnection(eProduct.DocumentsCorePackServer, eProductType.Professional);

        public ConnectionTests()
        {
            // Set before any CrmCommunicator call so that every request in this test goes to this
            // instance's crm.
            connection.InitParameters = new InitParameters { CrmServerUrl = crm.Url, OrganisationName = crm.Organization };
        }

        public void Dispose()
        {
            crm.Dispose();
        }

        [Fact]
        public void SettingsAreKeyRecordsOfTheProductsSettingsRecordWithKeysInAnyCase()
        {
            // Before any settings record exists, retrieval returns null.
            Assert.Null(SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePack, eProductType.EVAL, connection, false, false));
            // The settings record is created by hand with the product name and the product type
            // "server" that retrieval for DocumentsCorePackServer then finds.
            Entity record = new Entity("alvoria_belmetix_settings");
            record["alvoria_name"] = "DocumentsCorePack";
            record["alvoria_producttype"] = "server";
            connection.CrmCommunicator.Create(record);

            SettingsEntity config = SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Professional, connection, false, false);
            // These two writes differ only in case, so they land on one key and the later "true"
            // wins, as the read below shows.
            config.SetValue("UseSpsForDocuments", "false");
            config.SetValue("usespsfordocuments", "true");
            config.SetValue("SPSFolderContact", "/contacts");
            config.SetValue("SPSFolderaccount", "/accounts");
            // Deleting with a different case still removes the key written as "Gone".
            config.SetValue("Gone", "x");
            config.DeleteValue("GONE");

            // Retrieved for DocumentsCorePack/EVAL, yet it reads the values just written, so both
            // product identities resolve to this one settings record.
            SettingsEntity tool = SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePack, eProductType.EVAL, connection, false, false);
            Assert.Equal("true", tool.GetValue("UseSPSforDocuments", "false"));
            // The wildcard matches both SPSFolder keys regardless of their case, and the values
            // come back ordered /accounts then /contacts.
            Assert.Equal(new[] { "/accounts", "/contacts" }, tool.GetValues("spsfolder*"));
            Assert.Null(tool.GetValue("Gone"));

            // The plug-in's query (DirectoryCreatePlugin.GetSetting) finds the value.
            QueryExpression query = new QueryExpression("alvoria_belmetix_key");
            query.ColumnSet = new ColumnSet("alvoria_name", "alvoria_keyvalue");
            query.Criteria.AddCondition("alvoria_name", ConditionOperator.Equal, "usespsfordocuments");
            // The link joins each key to its settings record on the settings id, so the settings
            // record's name and product type can filter the keys.
            LinkEntity link = query.AddLink("alvoria_belmetix_settings", "alvoria_belmetix_settingsid", "alvoria_belmetix_settingsid");
            link.LinkCriteria.AddCondition("alvoria_name", ConditionOperator.Equal, "DocumentsCorePack");
            link.LinkCriteria.AddCondition("alvoria_producttype", ConditionOperator.Equal, "server");
            RetrieveMultipleResponse response = (RetrieveMultipleResponse)connection.CrmCommunicator.Execute(new RetrieveMultipleRequest { Query = query });
            Assert.Equal("true", response.EntityCollection.Entities[0]["alvoria_keyvalue"]);
        }

        [Fact]
        public void FetchGivesTheResultsetTheWebAppReads()
        {
            string countFetch = "<fetch aggregate='true'><entity name='task'><attribute name='activityid' aggregate='count' alias='count'/>"
                + "<filter><condition attribute='regardingobjectid' operator='eq' value='[GUID]'/></filter></entity></fetch>";
            // Formatted with "B" and upper-cased, the id takes the braced form {XXXXXXXX-...} that
            // replaces [GUID] in the count fetch.
            Guid account = Guid.NewGuid();
            // With no tasks, Fetch still returns a resultset root, with morerecords 0 and no rows.
            Assert.Equal("<resultset morerecords=\"0\" />", connection.CrmCommunicator.Fetch("<fetch><entity name='task'><attribute name='subject'/></entity></fetch>"));
            for (int i = 0; i < 2; i++)
            {
                Entity task = new Entity("task");
                task["regardingobjectid"] = new EntityReference("account", account);
                connection.CrmCommunicator.Create(task);
            }

            // As DocumentSummary.GetNodeCount parses it.
            string result = connection.CrmCommunicator.Fetch(countFetch.Replace("[GUID]", account.ToString("B").ToUpper()));
            DataSet ds = new DataSet();
            // Everything before the first ">" is dropped and a bare "<resultset" is put in its
            // place, so `<resultset morerecords="0">...` becomes `<resultset>...`. The DataSet
            // then infers a table named after the alias element "count". Because that element
            // carries attributes as well as text, its value lands in the column count_Text.
            ds.ReadXml(new StringReader("<resultset" + result.Remove(0, result.IndexOf(">"))));
            // Both created tasks point to the same account, so the aggregate is 2.
            Assert.Equal("2", ds.Tables["count"].Rows[0]["count_Text"].ToString());
        }

        [Fact]
        public void AConnectionToNoServerIsNoSuccess()
        {
            string messages = "";
            // Collects every message raised by the static event while the connection resets.
            ManagedConnection.MessageEvent listener = delegate(string message) { messages += message; };
            ManagedConnection.OnRaiseMessage += listener;
            // Stopping crm before the reset leaves the connection's InitParameters pointing at a
            // server that no longer answers; Dispose still runs on it at the end of the test.
            crm.Dispose();
            connection.ResetConnection();
            Assert.False(connection.ConnectionSuccess);
            // Removed from the static event so later tests in the collection don't append to this
            // test's string.
            ManagedConnection.OnRaiseMessage -= listener;
            Assert.Contains("Connection failed", messages);
        }
    }
}
