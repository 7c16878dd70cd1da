/*
 * Declares a contract that pairs a dictionary of entity names and counts with an XML document,
 * exposing enumeration of those pairs and node lookup by XPath.
 */
using System.Collections.Generic;
using System.Xml;
using System.Collections;

public interface ICRMEntityHTMLAssociater
{
    void AddEntity(string entityName, int count);
    void BuildHTMLCounts();
    System.Xml.XmlDocument XmlDoc
    {
        get;
        set;
    }
    System.Collections.Generic.Dictionary<string, int> Entities
    {
        get;
        set;
    }
    /// <summary>
    /// Yields the same name and count pairs that the Entities dictionary holds.
    /// </summary>
    System.Collections.Generic.IEnumerator<KeyValuePair<string, int>> GetEnumerator();
    System.Xml.XmlNode GetSingleNode(string nodeXPathExpression); 
}
