using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace ALVORIA.CrmDataProvider.MetaData
{
    /// <summary>
    /// The entity metadata of the organization, read once from CRM: every entity, the ones that
    /// can be customized, and each by its logical name.
    /// </summary>
    public class MetaDataCollection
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
        /// The entity of that logical name, or null where the organization has none.
        /// </summary>
        public EntityMetadata this[string inLogicalName]
        {
            get { return entities.FirstOrDefault(e => string.Equals(e.LogicalName, inLogicalName, StringComparison.OrdinalIgnoreCase)); }
        }
    }
}
