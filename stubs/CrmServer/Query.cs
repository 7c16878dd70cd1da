// CRM stand-in (stubs/CrmServer): runs a QueryExpression against the records of one organization.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CrmServer
{
    public static class Query
    {
        /// <summary>
        /// The records of the query's entity that meet its criteria, joined to its link entities
        /// (their columns as "alias.attribute"), with the columns asked for, one page as PageInfo
        /// asks (else TopCount, else all).
        /// </summary>
        public static EntityCollection Run(Store store, QueryExpression query)
        {
            List<Entity> rows = new List<Entity>();
            // query.Orders and Distinct are never read, so rows come in store order and duplicates
            // stay, whereas CRM sorts and removes them as asked.
            foreach (Entity record in store.Records(query.EntityName).Where(r => Matches(r, query.Criteria)))
            {
                foreach (AttributeCollection joined in Join(store, record, query.LinkEntities))
                {
                    Entity row = Project(record, query.ColumnSet);
                    row.Attributes.AddRange(joined);
                    rows.Add(row);
                }
            }
            bool paged = query.PageInfo != null && query.PageInfo.Count > 0;
            int count = paged ? query.PageInfo.Count : query.TopCount ?? rows.Count;
            int page = paged ? Math.Max(query.PageInfo.PageNumber, 1) : 1;
            EntityCollection result = new EntityCollection(rows.Skip((page - 1) * count).Take(count).ToList());
            result.EntityName = query.EntityName;
            result.MoreRecords = rows.Count > page * count;
            // This cookie holds only the page number and is never read back, since paging goes by
            // PageInfo.PageNumber alone; CRM's cookie carries the ids of the page's first and last
            // records.
            result.PagingCookie = result.MoreRecords ? "<cookie page=\"" + page + "\" />" : null;
            result.TotalRecordCount = query.PageInfo != null && query.PageInfo.ReturnTotalRecordCount ? rows.Count : -1;
            return result;
        }

        /// <summary>
        /// A copy of the record with only the columns asked for.
        /// </summary>
        public static Entity Project(Entity record, ColumnSet columns)
        {
            Entity row = new Entity(record.LogicalName, record.Id);
            foreach (KeyValuePair<string, object> a in record.Attributes)
            {
                if (columns != null && (columns.AllColumns || columns.Columns.Contains(a.Key)))
                {
                    row[a.Key] = a.Value;
                }
            }
            return row;
        }

        /// <summary>
        /// A value as the text conditions compare without case: a reference by its id, an option
        /// or an amount by its number, yes/no as 1/0, a DateTime sortable, an id without braces.
        /// </summary>
        public static string Text(object value)
        {
            if (value is AliasedValue) value = ((AliasedValue)value).Value;
            if (value is EntityReference) return ((EntityReference)value).Id.ToString();
            if (value is OptionSetValue) return ((OptionSetValue)value).Value.ToString();
            if (value is Money) return ((Money)value).Value.ToString(CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is DateTime) return ((DateTime)value).ToString("s");
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            Guid id;
            return Guid.TryParse(text, out id) ? id.ToString() : text;
        }

        static bool Matches(Entity record, FilterExpression filter)
        {
            if (filter == null) return true;
            List<bool> parts = filter.Conditions.Select(c => Meets(record, c)).Concat(filter.Filters.Select(f => Matches(record, f))).ToList();
            return filter.FilterOperator == LogicalOperator.And ? parts.All(p => p) : parts.Count == 0 || parts.Any(p => p);
        }

        static bool Meets(Entity record, ConditionExpression condition)
        {
            string value = Text(record.Contains(condition.AttributeName) ? record[condition.AttributeName] : null);
            List<string> values = condition.Values.Select(Text).ToList();
            switch (condition.Operator)
            {
                case ConditionOperator.Equal:
                case ConditionOperator.In:
                    return value != null && values.Contains(value, StringComparer.OrdinalIgnoreCase);
                case ConditionOperator.NotEqual:
                case ConditionOperator.NotIn:
                    return value != null && !values.Contains(value, StringComparer.OrdinalIgnoreCase);
                case ConditionOperator.Null:
                    return value == null;
                case ConditionOperator.NotNull:
                    return value != null;
                case ConditionOperator.Like:
                case ConditionOperator.NotLike:
                    // Only % and _ act as wildcards; Regex.Escape makes brackets literal, whereas
                    // CRM's like also reads [ ] as a set of characters.
                    bool like = value != null && Regex.IsMatch(value, "^" + Regex.Escape(values[0]).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    return condition.Operator == ConditionOperator.Like ? like : value != null && !like;
                default:
                    // Operators such as GreaterThan, LessThan or BeginsWith throw here, whereas
                    // CRM supports them.
                    throw new NotSupportedException("The CRM stand-in does not know the condition operator " + condition.Operator);
            }
        }

        /// <summary>
        /// Every combination of the records the links join to the record, as aliased attributes;
        /// an inner link without a match leaves none, an outer one a row without its columns.
        /// </summary>
        static List<AttributeCollection> Join(Store store, Entity record, DataCollection<LinkEntity> links)
        {
            List<AttributeCollection> rows = new List<AttributeCollection> { new AttributeCollection() };
            foreach (LinkEntity link in links)
            {
                string from = Text(record.Contains(link.LinkFromAttributeName) ? record[link.LinkFromAttributeName] : null);
                List<Entity> matches = store.Records(link.LinkToEntityName).Where(r => from != null && r.Contains(link.LinkToAttributeName)
                    && string.Equals(Text(r[link.LinkToAttributeName]), from, StringComparison.OrdinalIgnoreCase) && Matches(r, link.LinkCriteria)).ToList();
                if (matches.Count == 0 && link.JoinOperator == JoinOperator.LeftOuter) matches.Add(null);
                List<AttributeCollection> joined = new List<AttributeCollection>();
                foreach (AttributeCollection row in rows)
                {
                    foreach (Entity match in matches)
                    {
                        foreach (AttributeCollection inner in match == null ? new List<AttributeCollection> { new AttributeCollection() } : Join(store, match, link.LinkEntities))
                        {
                            AttributeCollection combined = new AttributeCollection();
                            combined.AddRange(row);
                            combined.AddRange(inner);
                            if (match != null)
                            {
                                foreach (KeyValuePair<string, object> a in Project(match, link.Columns).Attributes)
                                {
                                    combined[(link.EntityAlias ?? link.LinkToEntityName) + "." + a.Key] = new AliasedValue(link.LinkToEntityName, a.Key, a.Value);
                                }
                            }
                            joined.Add(combined);
                        }
                    }
                }
                rows = joined;
            }
            return rows;
        }
    }
}
