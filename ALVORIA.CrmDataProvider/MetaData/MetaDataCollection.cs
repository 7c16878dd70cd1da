using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace ALVORIA.CrmDataProvider.MetaData
{
    /// <summary>
    /// The entity metadata of the organization, read once from CRM: every entity (what it
    /// enumerates), the ones that can be customized, and each by its logical name.
    /// </summary>
    public class MetaDataCollection : IEnumerable<EntityMetadata>
    {
        private readonly ManagedConnection connection;
        private readonly List<EntityMetadata> entities;
        private readonly List<EntityMetadata> customizeableEntities;

        public MetaDataCollection(ManagedConnection inConnection)
        {
            connection = inConnection;
            RetrieveAllEntitiesRequest request = new RetrieveAllEntitiesRequest();
            request.EntityFilters = EntityFilters.Entity;
            request.RetrieveAsIfPublished = true;
            RetrieveAllEntitiesResponse response = (RetrieveAllEntitiesResponse)inConnection.CrmCommunicator.Execute(request);
            entities = response.EntityMetadata.OrderBy(e => e.LogicalName).ToList();
            customizeableEntities = entities.Where(e => e.IsCustomizable != null && e.IsCustomizable.Value).ToList();
        }

        public ManagedConnection Connection
        {
            get { return connection; }
        }

        public List<EntityMetadata> Entities
        {
            get { return entities; }
        }

        public List<EntityMetadata> CustomizeableEntities
        {
            get { return customizeableEntities; }
        }

        /// <summary>
        /// Keeps the entity metadata in CRM, as a note (CrmMetaDataCache.xml) on the product's
        /// settings record, and for a collection that knows the CRM server's version that version
        /// (setting CrmMetaDataCache), so that it can tell when the cache is outdated.
        /// </summary>
        public void SaveToCrmCache()
        {
            SettingsEntity settings = SettingsEntity.RetrieveSettingsEntity(connection.Product, eProductType.Product, connection, false, false);
            using (MemoryStream xml = new MemoryStream())
            {
                new DataContractSerializer(typeof(EntityMetadata[])).WriteObject(xml, entities.ToArray());
                settings.AddNote("CrmMetaDataCache", "CrmMetaDataCache.xml", xml.ToArray());
            }
            IMetaDataCacheInfo info = this as IMetaDataCacheInfo;
            if (info != null)
            {
                settings.SetValue("CrmMetaDataCache", info.GetCrmServerVersion());
            }
        }

        public IEnumerator<EntityMetadata> GetEnumerator()
        {
            return entities.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return entities.GetEnumerator();
        }

        /// <summary>
        /// The entity of that logical name, or null where the organization has none.
        /// </summary>
        public EntityMetadata this[string inLogicalName]
        {
            get { return entities.FirstOrDefault(e => string.Equals(e.LogicalName, inLogicalName, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    /// <summary>
    /// What a metadata cache knows of the server it was read from.
    /// </summary>
    public interface IMetaDataCacheInfo
    {
        string GetCrmServerVersion();
    }

    /// <summary>
    /// The metadata of a CRM server before update rollup 12, whose cache must be renewed when the
    /// server's version changes.
    /// </summary>
    public class MetaDataCollectionPreRU12 : MetaDataCollection, IMetaDataCacheInfo
    {
        public MetaDataCollectionPreRU12(ManagedConnection inConnection) : base(inConnection)
        {
        }

        string IMetaDataCacheInfo.GetCrmServerVersion()
        {
            return (string)Connection.CrmCommunicator.Execute(new OrganizationRequest("RetrieveVersion")).Results["Version"];
        }
    }
}
