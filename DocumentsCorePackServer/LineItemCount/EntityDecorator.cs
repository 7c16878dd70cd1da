/*
 * Base for decorators that count related records: it wraps another associator, forwards AddEntity
 * to it unless a subclass overrides that, and shares its EntityAssociaterList. It keeps three
 * pairs of state, a builder of raw fetch answers and the id list parsed from it, for active
 * activities, activity history and email previews. Subclasses append answers through the AddTo
 * methods, then call FillList once per pair.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;
using System.IO;


namespace DocumentsCorePackServer.LineItemCount
{
    public class EntityDecorator : AbstractEntityAssociater
    {

        private List<string> _activeGUIDs = new List<string>();
        public List<string> ActiveGUIDs
        {
            get { return _activeGUIDs; }
        }

        private StringBuilder _sbActiveGUIDs = new StringBuilder();
        public StringBuilder SbActiveGUIDs
        {
            get { return _sbActiveGUIDs; }
            set { _sbActiveGUIDs = value; }
        }

        private List<string> _historyGUIDs = new List<string>();
        public List<string> HistoryGUIDs
        {
            get { return _historyGUIDs; }
        }

        private StringBuilder _sbHistoryGUIDs = new StringBuilder();
        public StringBuilder SbHistoryGUIDs
        {
            get { return _sbHistoryGUIDs; }
            set { _sbHistoryGUIDs = value; }
        }

        private List<string> _historyGUIDsEM = new List<string>();
        public List<string> HistoryGUIDsEM
        {
            get { return _historyGUIDsEM; }
        }

        private StringBuilder _sbHistoryGUIDsEM = new StringBuilder();
        public StringBuilder SbHistoryGUIDsEM
        {
            get { return _sbHistoryGUIDsEM; }
            set { _sbHistoryGUIDsEM = value; }
        }

        protected AbstractEntityAssociater decoratedAssociator;

        public EntityDecorator(AbstractEntityAssociater decoratedAssociator)
        {
            this.decoratedAssociator = decoratedAssociator;
            // Copies the reference, not the entries, so both objects write to one dictionary.
            this.EntityAssociaterList = decoratedAssociator.EntityAssociaterList;
        }

        public override void AddEntity(string name, string fetchXML, string objId, string type, XmlNode xmlNodeParent)
        {
            decoratedAssociator.AddEntity(name, fetchXML, objId, type, xmlNodeParent);
        }

        protected void AddToActivityList(string result)
        {
            _sbActiveGUIDs.Append(result);
        }

        protected void AddToHistoryList(string result)
        {
            _sbHistoryGUIDs.Append(result);
        }

        protected void AddToHistoryEMList(string result)
        {
            _sbHistoryGUIDsEM.Append(result);
        }

        /// <summary>
        /// Appends to guids and never clears it; result may hold several resultset documents in a
        /// row, as built by the AddTo methods.
        /// </summary>
        protected void FillList(List<string> guids, string result)
        {
            if (string.IsNullOrEmpty(result))
            {
                return;
            }
            // Strips the plain root and result tags so several answers become one run of sibling
            // fields; a root tag with attributes would stay, which is why callers normalize it
            // first.
            result = result.Replace("<resultset>", "");
            result = result.Replace("</resultset>", "");
            result = result.Replace("<result>", "");
            result = result.Replace("</result>", "");

            // prepare tools for parsing
            XmlDocument xmlActiveResult = new XmlDocument();
            // A fresh resultset root holds the merged fields; setting InnerXml parses them and
            // throws on malformed text.
            XmlNode nodeResultSet = xmlActiveResult.CreateNode(XmlNodeType.Element, "resultset", "");
            xmlActiveResult.AppendChild(nodeResultSet);
            xmlActiveResult.DocumentElement.InnerXml = result;
            DataSet dsActiveResult = new DataSet();
            StringReader stringReader = new StringReader(xmlActiveResult.InnerXml);
            dsActiveResult.ReadXml(stringReader);

            // the [resultset][result][guid][/guid][/result][/resultset] structure
            // will be read into the table you can see below (dataSet.Tables)
            // table names: dataTable[i].ToString(); (example value: "officer.officerid")
            foreach (DataTable dataTable in dsActiveResult.Tables)
            {
                // Rows of the table named activityid.createdon are skipped.
                if (dataTable.ToString() != "activityid.createdon")
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        // Only the first column of each row is taken as an id.
                        guids.Add(dr.ItemArray[0].ToString());
                    }
                }
            }
        }
    }
}
