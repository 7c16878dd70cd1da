/*
 * Holds the fetch queries, image, id and entity metadata of one tree node, and converts them to
 * and from a single pipe-separated string. ToString writes the nine fields in fixed order after a
 * TreeNodeDetails: prefix, and FromString reads them back by position, so both must keep the same
 * order.
 */
using System;

namespace DocumentsCorePackServer
{
    [Serializable()]
    public class TreeNodeDetails
    {
        public string dataFetchXml;
        public string countFetchXml;
        public string imgUrl;
        public string guid;

        public string entityName;
        public string displayCollectionName;
        public string typeCode;
        public string primaryField;
        public string primaryKey;


        public override string ToString()
        {
            // Null fields are written as empty text, so after a round trip they come back as empty
            // strings rather than null. A value containing | shifts every later field.
            return "TreeNodeDetails:" + dataFetchXml + "|" + countFetchXml + "|" + imgUrl + "|" + guid + "|" + entityName + "|" + displayCollectionName + "|" + typeCode + "|" + primaryField + "|" + primaryKey;
        }

        public static TreeNodeDetails FromString(String tnd)
        {
            // Everything up to and including the first colon is dropped. Without a colon, IndexOf
            // returns -1, so the whole string is kept.
            string cleanString = tnd.Substring(tnd.IndexOf(":") + 1);

            TreeNodeDetails ret = new TreeNodeDetails();

            // Fewer than nine parts make the indexing below throw IndexOutOfRangeException, and
            // any parts beyond nine are ignored.
            string[] parts = cleanString.Split(new string[] { "|" }, StringSplitOptions.None);

            ret.dataFetchXml = parts[0];
            ret.countFetchXml = parts[1];
            ret.imgUrl = parts[2];
            ret.guid = parts[3];

            ret.entityName = parts[4];
            ret.displayCollectionName = parts[5];
            ret.typeCode = parts[6];
            ret.primaryField = parts[7];
            ret.primaryKey = parts[8];

            return ret;
        }
    }
}
