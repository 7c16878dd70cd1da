/*
 * Two small holder classes. The first pairs CRM entity metadata with two FetchXML strings, one for
 * data and one for a count, which can only be set through the constructor. The second wraps a
 * SharePoint template so that any display relying on ToString shows its title.
 */
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Windows.Forms;

using Microsoft.Xrm.Sdk.Metadata;
using ALVORIA.CrmDataProvider;
using DocumentsCorePackServerConfig.SitesSvc;

namespace DocumentsCorePackServerConfig.Classes
{
    internal class EntityTreeNodeTag
    {
        private EntityMetadata entity;
        private string dataFetchXml;
        private string countFetchXml;

        public EntityMetadata Entity { get { return this.entity; } set { this.entity = value; } }
        public string DataFetch { get { return this.dataFetchXml; } }
        public string CountFetch { get { return this.countFetchXml; } }

        /// <summary>
        /// With this constructor both fetch strings stay null, and only Entity can be assigned
        /// afterwards.
        /// </summary>
        public EntityTreeNodeTag()
        {
        }

        public EntityTreeNodeTag(EntityMetadata entity, string dataFetchXml, string countFetchXml)
        {
            this.entity = entity;
            this.dataFetchXml = dataFetchXml;
            this.countFetchXml = countFetchXml;
        }
    }

    internal class SharePointSiteItem
    {
        private Template spTemplate;

        public SharePointSiteItem(Template template) 
        {
            this.spTemplate = template;
        }

        public Template Template { get { return this.spTemplate; } }

        /// <summary>
        /// Assumes a template was passed in, since a null template throws here.
        /// </summary>
        public override string ToString()
        {
            return (this.spTemplate.Title);
        }
    }
}
