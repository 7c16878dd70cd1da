using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using ALVORIA.CrmDataProvider.MetaData;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// Parts of an entity's metadata that the collection does not hold from the start, read from
    /// CRM when first asked for and kept in the entity's metadata.
    /// </summary>
    public static class EntityMetadataExtension
    {
        public static OneToManyRelationshipMetadata[] OneToManyRelationshipsOnDemand(this EntityMetadata inEntity, MetaDataCollection inCollection)
        {
            if (inEntity.OneToManyRelationships == null)
            {
                EntityMetadata full = Retrieve(inEntity, inCollection, EntityFilters.Relationships);
                typeof(EntityMetadata).GetProperty("OneToManyRelationships").GetSetMethod(true).Invoke(inEntity, new object[] { full.OneToManyRelationships ?? new OneToManyRelationshipMetadata[0] });
            }
            return inEntity.OneToManyRelationships;
        }

        /// <summary>
        /// The entity's attributes, read with the filters given where the collection has none.
        /// </summary>
        public static AttributeMetadata[] AttributesOnDemand(this EntityMetadata inEntity, MetaDataCollection inCollection, EntityFilters inFilters)
        {
            if (inEntity.Attributes == null)
            {
                EntityMetadata full = Retrieve(inEntity, inCollection, inFilters);
                typeof(EntityMetadata).GetProperty("Attributes").GetSetMethod(true).Invoke(inEntity, new object[] { full.Attributes ?? new AttributeMetadata[0] });
            }
            return inEntity.Attributes;
        }

        private static EntityMetadata Retrieve(EntityMetadata inEntity, MetaDataCollection inCollection, EntityFilters inFilters)
        {
            RetrieveEntityRequest request = new RetrieveEntityRequest();
            request.LogicalName = inEntity.LogicalName;
            request.EntityFilters = inFilters;
            request.RetrieveAsIfPublished = true;
            return ((RetrieveEntityResponse)inCollection.Connection.CrmCommunicator.Execute(request)).EntityMetadata;
        }
    }
}
