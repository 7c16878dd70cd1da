// CRM stand-in (stubs/CrmServer): the records of one organization, kept as one XML file per entity
// (<data folder>/<organization>/<entity>.xml) and loaded when first asked for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;

namespace CrmServer
{
    /// <summary>
    /// A file holds &lt;record id="guid"&gt; elements with one child per attribute, named as the
    /// attribute: plain text is a string, else type="Int32|Boolean|Decimal|Double|DateTime|Guid|
    /// OptionSetValue|Money|EntityReference" (with entity="logical name" for EntityReference).
    /// </summary>
    public class Store
    {
        private readonly string folder;
        private readonly Func<string, string> primaryIdAttribute;
        private readonly Dictionary<string, List<Entity>> entities = new Dictionary<string, List<Entity>>();

        public Store(string folder, Func<string, string> primaryIdAttribute)
        {
            this.folder = folder;
            this.primaryIdAttribute = primaryIdAttribute;
        }

        /// <summary>
        /// All records of an entity, in the order they were created; the list is the store's own.
        /// </summary>
        public List<Entity> Records(string entityName)
        {
            List<Entity> records;
            if (!entities.TryGetValue(entityName, out records))
            {
                records = new List<Entity>();
                string file = Path.Combine(folder, entityName + ".xml");
                if (File.Exists(file))
                {
                    foreach (XElement x in XElement.Load(file).Elements("record"))
                    {
                        Entity e = new Entity(entityName, new Guid(x.Attribute("id").Value));
                        foreach (XElement a in x.Elements())
                        {
                            e[a.Name.LocalName] = FromXml(a);
                        }
                        e[primaryIdAttribute(entityName)] = e.Id;
                        records.Add(e);
                    }
                }
                entities[entityName] = records;
            }
            return records;
        }

        public void Save(string entityName)
        {
            Directory.CreateDirectory(folder);
            string primaryId = primaryIdAttribute(entityName);
            new XElement(entityName, Records(entityName).Select(e => new XElement("record", new XAttribute("id", e.Id),
                e.Attributes.Where(a => a.Value != null && a.Key != primaryId).Select(a => ToXml(a.Key, a.Value)))))
                .Save(Path.Combine(folder, entityName + ".xml"));
        }

        static XElement ToXml(string name, object value)
        {
            EntityReference reference = value as EntityReference;
            if (reference != null)
            {
                return new XElement(name, new XAttribute("type", "EntityReference"), new XAttribute("entity", reference.LogicalName), reference.Id);
            }
            if (value is OptionSetValue)
            {
                return new XElement(name, new XAttribute("type", "OptionSetValue"), ((OptionSetValue)value).Value);
            }
            if (value is Money)
            {
                return new XElement(name, new XAttribute("type", "Money"), ((Money)value).Value);
            }
            if (value is string)
            {
                return new XElement(name, value);
            }
            return new XElement(name, new XAttribute("type", value.GetType().Name), value);
        }

        static object FromXml(XElement a)
        {
            string type = (string)a.Attribute("type");
            switch (type)
            {
                case null:
                    return a.Value;
                case "EntityReference":
                    return new EntityReference((string)a.Attribute("entity"), new Guid(a.Value));
                case "OptionSetValue":
                    return new OptionSetValue((int)a);
                case "Money":
                    return new Money((decimal)a);
                case "Guid":
                    return (Guid)a;
                case "DateTime":
                    return (DateTime)a;
                default:
                    return Convert.ChangeType(a.Value, Type.GetType("System." + type), CultureInfo.InvariantCulture);
            }
        }
    }
}
