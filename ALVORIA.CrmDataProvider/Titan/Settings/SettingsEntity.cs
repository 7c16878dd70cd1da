using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace ALVORIA.CrmDataProvider.Titan.Settings
{
    /// <summary>
    /// The settings of one product in the CRM organization, as the plug-in reads them: an
    /// alvoria_belmetix_settings record (alvoria_name = the product's name, alvoria_producttype =
    /// "server") with alvoria_belmetix_key records holding a key (alvoria_name) and its value
    /// (alvoria_keyvalue) each. Keys compare without case, as callers write them in several cases.
    /// </summary>
    public partial class SettingsEntity
    {
        private ManagedConnection connection;
        private Guid settingsId;
        private Dictionary<string, Entity> keys;

        public eProduct Product { get; private set; }

        /// <summary>
        /// The settings of the product, or null where the organization holds none. Every edition
        /// of a product shares its one record; no caller sets either flag, and they change nothing.
        /// </summary>
        public static SettingsEntity RetrieveSettingsEntity(eProduct inProduct, eProductType inProductType, ManagedConnection inConnection, bool inFlag, bool inOtherFlag)
        {
            QueryExpression query = new QueryExpression("alvoria_belmetix_settings");
            query.Criteria.AddCondition("alvoria_name", ConditionOperator.Equal, ProductName(inProduct));
            query.Criteria.AddCondition("alvoria_producttype", ConditionOperator.Equal, "server");
            EntityCollection found = inConnection.CrmCommunicator.RetrieveMultiple(query);
            if (found.Entities.Count == 0)
            {
                return null;
            }
            SettingsEntity settings = new SettingsEntity();
            settings.connection = inConnection;
            settings.settingsId = found.Entities[0].Id;
            settings.Product = inProduct;
            settings.Refresh();
            return settings;
        }

        /// <summary>
        /// The name of a product's settings record: one for all names of DocumentsCorePack, else
        /// the product's own name.
        /// </summary>
        internal static string ProductName(eProduct inProduct)
        {
            switch (inProduct)
            {
                case eProduct.DocumentsCorePack:
                case eProduct.DocumentsCorePackServer:
                case eProduct.DocumentProcessing:
                case eProduct.DocLocPrevCrm6:
                case eProduct.WordMailMerge:
                case eProduct.TitanDocumentsCore:
                    return "DocumentsCorePack";
                default:
                    return inProduct.ToString();
            }
        }

        /// <summary>
        /// Reads the keys again from CRM.
        /// </summary>
        public void Refresh()
        {
            QueryExpression query = new QueryExpression("alvoria_belmetix_key");
            query.ColumnSet = new ColumnSet("alvoria_name", "alvoria_keyvalue");
            query.Criteria.AddCondition("alvoria_belmetix_settingsid", ConditionOperator.Equal, settingsId);
            keys = new Dictionary<string, Entity>(StringComparer.OrdinalIgnoreCase);
            foreach (Entity key in connection.CrmCommunicator.RetrieveMultiple(query).Entities)
            {
                keys[(string)key["alvoria_name"]] = key;
            }
        }

        /// <summary>
        /// The value of the key, or null where it is not set.
        /// </summary>
        public string GetValue(string inKey)
        {
            return GetValue(inKey, null);
        }

        public string GetValue(string inKey, string inDefault)
        {
            Entity key;
            if (keys.TryGetValue(inKey, out key) && key.Contains("alvoria_keyvalue"))
            {
                return (string)key["alvoria_keyvalue"];
            }
            return inDefault;
        }

        /// <summary>
        /// Every value is kept whole in its one key, so looking for split values finds the same.
        /// </summary>
        public string GetValue(string inKey, string inDefault, bool inFlag, bool searchForSplitValues)
        {
            return GetValue(inKey, inDefault);
        }

        /// <summary>
        /// The keys that match the pattern: "Prefix*" for every key beginning so, else the key
        /// itself; sorted, so that lists of keys with the same endings pair up.
        /// </summary>
        public List<string> GetKeys(string inPattern)
        {
            return keys.Keys.Where(k => inPattern.EndsWith("*") ? k.StartsWith(inPattern.TrimEnd('*'), StringComparison.OrdinalIgnoreCase)
                : string.Equals(k, inPattern, StringComparison.OrdinalIgnoreCase)).OrderBy(k => k, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// The values of the keys GetKeys gives for the pattern, in its order.
        /// </summary>
        public List<string> GetValues(string inPattern)
        {
            return GetKeys(inPattern).Select(k => GetValue(k)).ToList();
        }

        /// <summary>
        /// Writes the value to CRM, into the key's record or a new one.
        /// </summary>
        public void SetValue(string inKey, string inValue)
        {
            Entity key;
            if (keys.TryGetValue(inKey, out key))
            {
                Entity update = new Entity("alvoria_belmetix_key", key.Id);
                update["alvoria_keyvalue"] = inValue;
                connection.CrmCommunicator.Update(update);
                key["alvoria_keyvalue"] = inValue;
            }
            else
            {
                key = new Entity("alvoria_belmetix_key");
                key["alvoria_name"] = inKey;
                key["alvoria_keyvalue"] = inValue;
                key["alvoria_belmetix_settingsid"] = new EntityReference("alvoria_belmetix_settings", settingsId);
                key.Id = connection.CrmCommunicator.Create(key);
                keys[inKey] = key;
            }
        }

        /// <summary>
        /// Each value is written to CRM at once and kept here, cached or not.
        /// </summary>
        public void SetValue(string inKey, string inValue, bool isCached)
        {
            SetValue(inKey, inValue);
        }

        public void DeleteValue(string inKey)
        {
            Entity key;
            if (keys.TryGetValue(inKey, out key))
            {
                connection.CrmCommunicator.Delete("alvoria_belmetix_key", key.Id);
                keys.Remove(inKey);
            }
        }
    }
}
