namespace DocumentsCorePackServerConfig.Forms
{
    using DocumentsCorePackServerConfig.Classes;

    /// <summary>
    /// The name of a navigation item of the LineItemCount tool.
    /// </summary>
    public class NavItemDialog : FieldsDialog
    {
        private readonly System.Windows.Forms.TextBox name;

        public NavItemDialog()
        {
            Text = "Navigation item";
            name = AddField("Name");
        }

        public string NaviItem { get { return name.Text; } set { name.Text = value; } }
    }

    /// <summary>
    /// The name of a subfolder to create for each record.
    /// </summary>
    public class ConfSubfoldersAddFolder : FieldsDialog
    {
        private readonly System.Windows.Forms.TextBox name;

        public ConfSubfoldersAddFolder()
        {
            Text = "Subfolder";
            name = AddField("Folder name");
        }

        public string FolderName { get { return name.Text; } set { name.Text = value; } }
    }

    /// <summary>
    /// The SharePoint site of one entity: its address, the template of the sites below it and
    /// the name of their document library.
    /// </summary>
    public class SpRelationshipsSiteEntitySpecific : FieldsDialog
    {
        private readonly System.Windows.Forms.TextBox siteUrl;
        private readonly System.Windows.Forms.TextBox templateDisplayName;
        private readonly System.Windows.Forms.TextBox templateInternalName;
        private readonly System.Windows.Forms.TextBox docLibName;

        public SpRelationshipsSiteEntitySpecific()
        {
            siteUrl = AddField("Site URL");
            templateDisplayName = AddField("Template");
            templateInternalName = AddField("Template name");
            docLibName = AddField("Document library");
        }

        public string EntityName { get; set; }
        public string SiteUrl { get { return siteUrl.Text; } set { siteUrl.Text = value; } }
        public string TemplateDisplayName { get { return templateDisplayName.Text; } set { templateDisplayName.Text = value; } }
        public string TemplateInternalName { get { return templateInternalName.Text; } set { templateInternalName.Text = value; } }
        public string DocLibName { get { return docLibName.Text; } set { docLibName.Text = value; } }
    }
}
