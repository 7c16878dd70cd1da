/*
 * Wraps a CRM business unit record as a typed entity, reading and writing its name and
 * businessunitid through the base Entity's attribute collection.
 */
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;

namespace CrmDataProvider.CRMWebService
{
    /// <summary>
    /// A CRM business unit, early bound.
    /// </summary>
    [EntityLogicalName("businessunit")]
    public class BusinessUnit : Entity
    {
        public BusinessUnit() : base("businessunit")
        {
        }

        public string Name
        {
            get { return GetAttributeValue<string>("name"); }
            set { this["name"] = value; }
        }

        public Guid? BusinessUnitId
        {
            // Null when the record holds no businessunitid attribute, for example one created here
            // and never assigned.
            get { return GetAttributeValue<Guid?>("businessunitid"); }
            set { this["businessunitid"] = value; }
        }
    }
}
