// CRM stand-in (stubs/CrmServer): the entity metadata it answers RetrieveEntity and RetrieveAllEntities
// from, read from metadata.xml beside the exe.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;

namespace CrmServer
{
    public static class Metadata
    {
        /// <summary>
        /// Each XML attribute sets the metadata property of the same name (labels in language 1033);
        /// &lt;attribute Kind="String"&gt; makes a StringAttributeMetadata, and so on, and
        /// &lt;onetomany&gt; a 1:N relationship from the entity's primary id.
        /// </summary>
        public static List<EntityMetadata> Load(string file)
        {
            List<EntityMetadata> entities = new List<EntityMetadata>();
            foreach (XElement x in XElement.Load(file).Elements("entity"))
            {
                EntityMetadata entity = Fill(new EntityMetadata(), x);
                Set(entity, "Attributes", x.Elements("attribute").Select(a => Fill((AttributeMetadata)Activator.CreateInstance(
                    typeof(AttributeMetadata).Assembly.GetType("Microsoft.Xrm.Sdk.Metadata." + (string)a.Attribute("Kind") + "AttributeMetadata"), true), a, entity.LogicalName)).ToArray());
                Set(entity, "OneToManyRelationships", x.Elements("onetomany").Select(r => Fill(new OneToManyRelationshipMetadata
                    { ReferencedEntity = entity.LogicalName, ReferencedAttribute = entity.PrimaryIdAttribute }, r)).ToArray());
                entities.Add(entity);
            }
            return entities;
        }

        static T Fill<T>(T target, XElement x, string entityName = null)
        {
            if (entityName != null) Set(target, "EntityLogicalName", entityName);
            foreach (XAttribute a in x.Attributes().Where(a => a.Name != "Kind"))
            {
                Type type = target.GetType().GetProperty(a.Name.LocalName).PropertyType;
                type = Nullable.GetUnderlyingType(type) ?? type;
                object value;
                if (type == typeof(Label)) value = new Label(new LocalizedLabel(a.Value, 1033), new[] { new LocalizedLabel(a.Value, 1033) });
                else if (type == typeof(BooleanManagedProperty)) value = new BooleanManagedProperty(bool.Parse(a.Value));
                else if (type == typeof(string[])) value = a.Value.Split(',');
                else if (type.IsEnum) value = Enum.Parse(type, a.Value);
                else value = Convert.ChangeType(a.Value, type, CultureInfo.InvariantCulture);
                Set(target, a.Name.LocalName, value);
            }
            return target;
        }

        static void Set(object target, string property, object value)
        {
            target.GetType().GetProperty(property).GetSetMethod(true).Invoke(target, new[] { value });
        }
    }
}
