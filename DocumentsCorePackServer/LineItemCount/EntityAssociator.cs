/*
 * Counts related CRM records for navigation items. While NavigationItemsXml is still null, the
 * constructor loads it from the stored product settings. It then creates one
 * CRMEntityHTMLAssociator per child element of its root, keyed by element name. AddEntity runs a
 * count fetch for one entity and record id and passes the count to the associator named by
 * ContextName. BuildHTMLCounts then asks every associator to build its output. ContextName must
 * therefore match one of the element names.
 */
using System;
using System.Xml;
using System.Net.Sockets;

using Microsoft.Xrm.Sdk.Workflow;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.WebServiceClient;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Messages;

using System.Collections.Generic;

namespace DocumentsCorePackServer.LineItemCount
{
    #region EntityAssociator

    public class EntityAssociator : AbstractEntityAssociater
    {
        #region ContextName

        String _contextName;

        public String ContextName
        {
            get
            {
                return _contextName;
            }
            set
            {
                _contextName = value;
            }
        }
        #endregion

        public EntityAssociator(String inSettingsPrefixName, String inCrmObjectTypeCode)
        {
            ContextName = inSettingsPrefixName;

            // The settings value named by inSettingsPrefixName must be well-formed XML, or LoadXml
            // throws and the associator list is never built.
            if (NavigationItemsXml == null)
            {
                NavigationItemsXml = new XmlDocument();

                ALVORIA.CrmDataProvider.Titan.Settings.SettingsEntity settingsEntity = 
                    ALVORIA.CrmDataProvider.Titan.Settings.SettingsEntity.RetrieveSettingsEntity(ALVORIA.CrmDataProvider.Titan.Settings.eProduct.DocLocPrevCrm6, ALVORIA.CrmDataProvider.Titan.Settings.eProductType.Server, DocumentsCorePackServer.Controller.Instance.ManagedConnection, false, false);
                String settingText = settingsEntity.GetValue(inSettingsPrefixName);

                NavigationItemsXml.LoadXml(settingText);
            }

            // The list is rebuilt on every construction. Two child elements with the same name
            // make Add throw ArgumentException.
            EntityAssociaterList = new Dictionary<String, CRMEntityHTMLAssociator>();
            foreach (XmlNode node in NavigationItemsXml.DocumentElement.ChildNodes)
            {
                CRMEntityHTMLAssociator crmEntityHTMLAssociator = new CRMEntityHTMLAssociator(node.Name);
                EntityAssociaterList.Add(node.Name, crmEntityHTMLAssociator);
            }
        }

        /// <summary>
        /// Must run after the AddEntity calls, because each associator builds from the counts it
        /// has received.
        /// </summary>
        public void BuildHTMLCounts()
        {
            foreach (CRMEntityHTMLAssociator crmEntityHTMLAssociator in EntityAssociaterList.Values)
            {
                crmEntityHTMLAssociator.BuildHTMLCounts();
            }
        }

        public override void AddEntity(String crmEntityName, String fetchXML, String objId, String type, XmlNode xmlNodeParent)
        {
            if (ALVORIA.CrmDataProvider.MemberDebugging.MemberDebugEnabled.Enabled)
                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("base-add-entity: name=" + crmEntityName + ";fetchxml=" + fetchXML + ";objid=" + objId);

            XmlDocument entityFetchXml = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = entityFetchXml.CreateXmlDeclaration("1.0", "utf-8", "yes");
            entityFetchXml.AppendChild(xmldecl);

            entityFetchXml.LoadXml(fetchXML);
            XmlNode currXmlNodeLeaf = entityFetchXml.SelectSingleNode("/fetch/entity/filter");

            XmlNode currXmlHNodeLeaf = NavigationItemsXml.SelectSingleNode("//" + crmEntityName);

            // Every [GUID] placeholder in the fetch XML is replaced by objId before the fetch. A
            // null or empty result means there is no count, and the method returns without
            // touching any associator.
            String strResultSet = Controller.Instance.ManagedConnection.CrmCommunicator.Fetch(entityFetchXml.InnerXml.Replace("[GUID]", objId));
            if (String.IsNullOrEmpty(strResultSet))
            {
                return;
            }

            XmlDocument fetchResultDocument = new XmlDocument();
            xmldecl = fetchResultDocument.CreateXmlDeclaration("1.0", "utf-8", "yes");
            fetchResultDocument.AppendChild(xmldecl);
            fetchResultDocument.LoadXml(strResultSet);

            // The result must contain /resultset/result/count with a text child holding an
            // integer. Otherwise a NullReferenceException or FormatException propagates to the
            // caller.
            XmlNode resultNode = fetchResultDocument.SelectSingleNode("/resultset/result/count");
            int count = int.Parse(resultNode.FirstChild.Value);

            // For customeraddress, the fetched count is lowered by two before it is stored; for
            // example, 5 is stored as 3.
            if (crmEntityName == "customeraddress")
            {
                count = count - 2;
            }

            if (ALVORIA.CrmDataProvider.MemberDebugging.MemberDebugEnabled.Enabled)
            {
                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(crmEntityName + ": " + count);
                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("fetch-xml-result: " + resultNode.FirstChild.Value);
            }

            // Always stored under the associator named by ContextName, not under crmEntityName. A
            // ContextName missing from the list throws KeyNotFoundException.
            EntityAssociaterList[ContextName].AddEntity(crmEntityName, count);
        }
    }

    #endregion
}
