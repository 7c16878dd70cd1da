// CRM stand-in (stubs/CrmServer): answers ExecuteFetch, reading the FetchXML into a QueryExpression.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CrmServer
{
    public static class Fetch
    {
        /// <summary>
        /// Only these FetchXML operators are mapped; any other, such as gt or lt, makes Filter
        /// throw NotSupportedException, whereas CRM's FetchXML accepts them.
        /// </summary>
        static readonly Dictionary<string, ConditionOperator> operators = new Dictionary<string, ConditionOperator>
        {
            { "eq", ConditionOperator.Equal }, { "ne", ConditionOperator.NotEqual }, { "neq", ConditionOperator.NotEqual },
            { "null", ConditionOperator.Null }, { "not-null", ConditionOperator.NotNull }, { "in", ConditionOperator.In },
            { "not-in", ConditionOperator.NotIn }, { "like", ConditionOperator.Like }, { "not-like", ConditionOperator.NotLike }
        };

        /// <summary>
        /// The legacy resultset XML: &lt;resultset morerecords="0"&gt; with one &lt;result&gt; per row
        /// and an element per attribute (ids as {GUID}); for an aggregate count one result holding
        /// &lt;alias formattedvalue="n"&gt;n&lt;/alias&gt;; no rows give &lt;resultset morerecords="0" /&gt;.
        /// </summary>
        public static string Run(Store store, string fetchXml)
        {
            XElement fetch = XElement.Parse(fetchXml);
            XElement entity = fetch.Element("entity");
            QueryExpression query = new QueryExpression((string)entity.Attribute("name"));
            // Order elements are never read, so rows keep store order, whereas CRM sorts by them.
            Read(entity, query.ColumnSet, query.Criteria, query.LinkEntities);
            if (fetch.Attribute("count") != null)
            {
                query.PageInfo = new PagingInfo { Count = (int)fetch.Attribute("count"), PageNumber = (int?)fetch.Attribute("page") ?? 1 };
            }
            EntityCollection rows = Query.Run(store, query);
            XElement resultset = new XElement("resultset", new XAttribute("morerecords", rows.MoreRecords ? 1 : 0));
            // A count aggregate is the number of rows Query.Run returned, whatever groupby says,
            // whereas CRM gives one result per group.
            XElement count = entity.Elements("attribute").FirstOrDefault(a => ((string)a.Attribute("aggregate") ?? "").StartsWith("count"));
            if (count != null)
            {
                resultset.Add(new XElement("result", new XElement((string)count.Attribute("alias"), new XAttribute("formattedvalue", rows.Entities.Count), rows.Entities.Count)));
            }
            else
            {
                foreach (Entity row in rows.Entities)
                {
                    resultset.Add(new XElement("result", row.Attributes.Select(a => new XElement(a.Key, Format(a.Value)))));
                }
            }
            return resultset.ToString(SaveOptions.DisableFormatting);
        }

        static string Format(object value)
        {
            if (value is AliasedValue) value = ((AliasedValue)value).Value;
            return value is EntityReference || value is Guid ? "{" + Query.Text(value).ToUpper() + "}" : Query.Text(value);
        }

        static void Read(XElement node, ColumnSet columns, FilterExpression criteria, DataCollection<LinkEntity> links)
        {
            columns.AllColumns = node.Element("all-attributes") != null;
            columns.AddColumns(node.Elements("attribute").Select(a => (string)a.Attribute("name")).ToArray());
            foreach (XElement filter in node.Elements("filter"))
            {
                criteria.AddFilter(Filter(filter));
            }
            foreach (XElement x in node.Elements("link-entity"))
            {
                LinkEntity link = new LinkEntity((string)node.Attribute("name"), (string)x.Attribute("name"), (string)x.Attribute("to"), (string)x.Attribute("from"),
                    (string)x.Attribute("link-type") == "outer" ? JoinOperator.LeftOuter : JoinOperator.Inner);
                link.EntityAlias = (string)x.Attribute("alias");
                Read(x, link.Columns, link.LinkCriteria, link.LinkEntities);
                links.Add(link);
            }
        }

        static FilterExpression Filter(XElement x)
        {
            FilterExpression filter = new FilterExpression((string)x.Attribute("type") == "or" ? LogicalOperator.Or : LogicalOperator.And);
            foreach (XElement c in x.Elements("condition"))
            {
                List<object> values = c.Elements("value").Select(v => (object)v.Value).ToList();
                if (c.Attribute("value") != null) values.Add(c.Attribute("value").Value);
                ConditionOperator op;
                if (!operators.TryGetValue((string)c.Attribute("operator"), out op))
                {
                    throw new NotSupportedException("The CRM stand-in does not know the fetch operator " + (string)c.Attribute("operator"));
                }
                filter.AddCondition((string)c.Attribute("attribute"), op, values.ToArray());
            }
            foreach (XElement inner in x.Elements("filter"))
            {
                filter.AddFilter(Filter(inner));
            }
            return filter;
        }
    }
}
