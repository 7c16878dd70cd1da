/*
 * Plain holder for a site URL, two template names and a document library name. The constructor
 * fills all four, and each has a get/set property with no checks, so null or empty values pass
 * through unchanged.
 */
using System.Windows.Forms;

namespace DocumentsCorePackServerConfig.Classes
{
    public class EntitySpecificSiteConfigurationHelper
    {
        private string siteUrl;
        public string SiteUrl
        {
            get { return siteUrl; }
            set { siteUrl = value; }
        }

        private string spTemplateInternalName;
        public string SpTemplateInternalName
        {
            get { return spTemplateInternalName; }
            set { spTemplateInternalName = value; }
        }

        private string docLibName;
        /// <summary>
        /// DoclibName is spelled with a lowercase l, unlike its backing field docLibName.
        /// </summary>
        public string DoclibName
        {
            get { return docLibName; }
            set { docLibName = value; }
        }

        /// <summary>
        /// SpTemplate reads and writes spTemplateDefaultName; this property and its field have
        /// different names, unlike the other three pairs.
        /// </summary>
        private string spTemplateDefaultName;
        public string SpTemplate
        {
            get { return spTemplateDefaultName; }
            set { spTemplateDefaultName = value; }
        }


        /// <summary>
        /// The spTemplate argument goes to SpTemplate and spTemplateInternalName goes to
        /// SpTemplateInternalName.
        /// </summary>
        public EntitySpecificSiteConfigurationHelper(string siteUrl, string spTemplateInternalName, string spTemplate, string docLibName)
        {
            this.siteUrl = siteUrl;
            this.spTemplateDefaultName = spTemplate;
            this.spTemplateInternalName = spTemplateInternalName;

            this.docLibName = docLibName;
        }
    }
}
