using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;
using System.IO;
// referencing the CRM-helper object to get access to native CRM objects
using ALVORIA.CrmDataProvider;
namespace DocumentsCorePackServer.LineItemCount
{
    /// <summary>
    /// Counts records for one navigation entry: each matching inner query gets its own counter,
    /// then the entry's own fetchXML gets one.
    /// </summary>
    public class ConcreteEntityDecorator : EntityDecorator
    {
        public ConcreteEntityDecorator(EntityAssociator decoratedAssociater) : base(decoratedAssociater)
        {
        }

        #region duplication

        private string comparisonGUID = string.Empty;

        #endregion

        public override void AddEntity(string name, string fetchXML, string objId, string type, XmlNode xmlNodeParent)
        {
            try
            {
                // prepare tools for parsing
                XmlDocument xmlFetch = new XmlDocument();
                List<string> guids = new List<string>();

                // CASE 1 undefined is the entityType that will be passed to
                // CASE 2 for each type crm will start to fetch one by one
                // CASE 3 INNER
                // these nodes have preference against the root-node.
                // the sum of the result will be filed under the same node
                // for generating and numbering the output-GUID
                // THIS IS ALSO WHY THEY ARE RETRIEVED FIRST!
                // there can be several inner nodes 
                XmlNode xmlNodeParentInner = AbstractEntityAssociater.NavigationItemsXml.SelectSingleNode("//" + name);
                if (xmlNodeParentInner == null)
                {
                    return;
                }
                // Starts at 1 and rises for every child, matching or not, so an inner key number
                // reflects its position among all children.
                int i = 1;
                //variable for the GUIDs that could come up from both the above INNER Known as INNNER_1
                int counter = 0;
                string resultString = string.Empty;

                // this string will hold the ID of the inner node who had results
                string innerName = string.Empty;

                string[] arrTypes = new string[] { };
                // for each inner child fetch xml will be asked against crm
                foreach (XmlNode xmlNodeInner in xmlNodeParentInner)
                {
                    // GUID lists analysis
                    // in here the types from the xml will be checkt!
                    // so there can exist configuration where specific element will only
                    // be taken in charge for specific CRM types for fetching...
                    if (xmlNodeInner.Name == "inner" && xmlNodeInner.Attributes["type"] != null)
                    {
                        arrTypes = xmlNodeInner.Attributes["type"].Value.Split(';');
                    }
                    if (System.Array.IndexOf(arrTypes, type) > -1 || arrTypes.Length < 1)
                    {
                        // load from config
                        string strXmlNodeInner = xmlNodeInner.FirstChild.InnerText;
                        xmlFetch.LoadXml(strXmlNodeInner);
                        // Reset per query so a failed or empty fetch stores 0 instead of the
                        // previous count.
                        counter = 0;
                        // now ask crm for the result
                        resultString = Controller.Instance.ManagedConnection.CrmCommunicator.Fetch(xmlFetch.InnerXml.Replace("[GUID]", objId));

                        if (!string.IsNullOrEmpty(resultString))
                        {
                            // clean the non needed stuff from xml for able to handle it easier
                            if (resultString != "<resultset morerecords=\"0\" />")
                            {
                                resultString = "<resultset" + resultString.Remove(0, resultString.IndexOf(">"));

                                // in here the parsing process takes place, each result will be
                                // added to the respective global List
                                DataSet dsResult = new DataSet();
                                StringReader stringReader = new StringReader(resultString);
                                dsResult.ReadXml(stringReader);
                                // the [resultset][result][guid][/guid][/result][/resultset] structure
                                // will be read into the table you can see below (dataSet.Tables)
                                // table names: dataTable[i].ToString(); (example value: "officer.officerid")
                                foreach (DataTable dataTable in dsResult.Tables)
                                {
                                    foreach (DataRow dr in dataTable.Rows)
                                    {
                                        guids.Add(dr.ItemArray[0].ToString());
                                    }
                                }
                                try
                                {
                                    // Only rows of the table named "result" count; a missing table
                                    // throws, is swallowed, and counter stays 0.
                                    counter = dsResult.Tables["result"].Rows.Count;
                                }
                                catch { }
                            }
                            if (Controller.Debug)
                            {
                                StringBuilder msg = new StringBuilder();
                                msg.Append("fetch-xml: ");
                                msg.Append(xmlFetch.InnerXml.Replace("[GUID]", objId));
                                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(msg.ToString());
                                msg = new StringBuilder();
                                msg.Append("fetch-xml-result: ");
                                msg.Append(resultString);
                                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(msg.ToString());
                            }
                            // The key of the first child that returned a result is kept for the
                            // duplicate correction below.
                            if (innerName == string.Empty)
                            {
                                innerName = name + "inner" + i.ToString();
                            }
                            ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].AddEntity(name + "inner" + i.ToString(), counter);
                        }
                    }
                    i++;
                    arrTypes = new string[] { };
                }
                // if there are no inner nodes (0) the global list will be filled like
                // in here
                if (!string.IsNullOrEmpty(fetchXML))
                {
                    xmlFetch.LoadXml(fetchXML);
                    counter = 0;
                    resultString = Controller.Instance.ManagedConnection.CrmCommunicator.Fetch(xmlFetch.InnerXml.Replace("[GUID]", objId));

                    // An empty result counts no records; the duplicate correction at the end still runs.
                    if (string.IsNullOrEmpty(resultString))
                    {
                        resultString = "<resultset morerecords=\"0\" />";
                    }

                    // clean the non needed stuff from xml for able to handle it easier
                    if (resultString != "<resultset morerecords=\"0\" />")
                    {
                        resultString = "<resultset" + resultString.Remove(0, resultString.IndexOf(">"));

                        // in here the parsing process takes place, each result will be
                        // added to the respective global List
                        DataSet dsResult = new DataSet();
                        StringReader stringReader = new StringReader(resultString);
                        dsResult.ReadXml(stringReader);

                        // the relation's fetch is the entity's CountFetch: its aggregate count
                        try
                        {
                            counter = System.Convert.ToInt32(dsResult.Tables["count"].Rows[0]["count_Text"].ToString());
                        }
                        catch { }
                    }

                    #region customeraddres

                    // customeraddress detection to the rescue!
                    // for all the hardcodings up here this will
                    // set it easy on everything else!
                    if (name == "customeraddress")
                    {
                        // Fixed adjustment for this name; counts under 2 turn negative.
                        counter -= 2;
                    }

                    #endregion
                    if (Controller.Debug)
                    {

                        StringBuilder msg = new StringBuilder();
                        msg.Append("fetch-xml: ");
                        msg.Append(xmlFetch.InnerXml.Replace("[GUID]", objId));
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(msg.ToString());
                        msg = new StringBuilder();
                        msg.Append("fetch-xml-result: ");
                        msg.Append(resultString);
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(msg.ToString());
                    }
                    ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].AddEntity(name, counter);
                }
                // here follows another duplicate checker since there can exist inner products
                // whose result will be added to each other.
                // for these cases the duplicates will be eliminated
                int z = 0;
                // Subtracted from one inner key: the item counts the sum of its inner keys, so a
                // record that several inner queries found counts once.
                if (!string.IsNullOrEmpty(innerName))
                {
                    List<string> removers = new List<string>();
                    foreach (string guid in guids)
                    {
                        if (!removers.Contains(guid))
                        {
                            this.comparisonGUID = guid;

                            if (guids.FindAll(this.CheckCompare).Count > 1)
                            {
                                z = z + guids.FindAll(this.CheckCompare).Count - 1;
                                if (!removers.Contains(guid))
                                {
                                    removers.Add(guid);
                                }
                            }
                        }
                    }
                    ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].Entities[innerName] =
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].Entities[innerName] - z;
                }

            }
            catch (System.Exception e)
            {
                if (Controller.Debug)
                {
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(e.Message);
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(string.Empty);
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(e.StackTrace);
                }
            }
        }
        private bool CheckCompare(string item)
        {
            if (item == this.comparisonGUID)
            {
                return true;
            }
            return false;
        }

    }
}
