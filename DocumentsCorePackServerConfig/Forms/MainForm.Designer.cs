using System.Drawing;
using System.Windows.Forms;
using DocumentsCorePackServerConfig.Classes;
using Telerik.WinControls.UI;

namespace DocumentsCorePackServerConfig.Forms
{
    public partial class MainForm
    {
        #region Controls

        private TabControl tabStrip;
        private ProgressBar progressBar;
        private Timer tmrInit;
        private Label savingLabel;
        private Button saveButton;
        private Button cancelButton;

        // General
        private AdvancedComboBox cbxLanguage;
        private AdvancedComboBox cmbDataSource;
        private AdvancedCheckBox chbDebug;
        private AdvancedCheckBox chbCrm4;
        private AdvancedCheckBox disableMailMergeCheckBox;
        private AdvancedCheckBox rdbSaveTemplatesLocally;
        private AdvancedTextBox tbxNamesToCut;
        private AdvancedTextBox tbxReplace;
        private TextBox additionalEntitiesTextBox;
        private TextBox entitiesDontShowTextBox;
        private LinkLabel lbMetaDataCache;
        private FolderBrowserDialog fbdTemplatesFolder;
        private OpenFileDialog fbdTemplateFolder;
        private DataGridView lbSharepointEntityBasedConfigurationExt;

        // Print in Word
        private DataGridView dataGridViewEntities;
        private DataGridViewTextBoxColumn colDisplayNameEntities;
        private DataGridViewTextBoxColumn colLogicalNameEntities;
        private DataGridViewCheckBoxColumn colPrintInWordActive;
        private AdvancedTextBox tbxPrintInWordButtonName;
        private AdvancedTextBox tbxOpenDocumentsButtonName;
        private AdvancedCheckBox chbShowOpenDocumentsButton;
        private AdvancedCheckBox rdbSupportButtons;
        private AdvancedCheckBox rdbNavFlyOut;
        private AdvancedTextBox tbxFxNavBar;
        private AdvancedTextBox tbxSpsNavBar;

        // File Explorer
        private AdvancedCheckBox cbEnableCRMIntegratedSharepoint;
        private Panel tbDummy;
        private AdvancedTextBox localFolderTextBox;
        private AdvancedCheckBox cbFieldBasedSharePoint;
        private Button bFxBu;
        private Button bFieldOrFxUserMapping;
        private CheckBox bcbAutoTemplate;
        private RadLabelElement rtlbFxSaveOnDesktopInUserDesktop;
        private RadLabelElement rtlbFxDontSaveInSameDesktop;
        private RadLabelElement rtlFxUserBusinessUnitMapping;
        private RadLabelElement uiEntityCsv;

        // SharePoint
        private AdvancedCheckBox cbEnableSharePointStorage;
        private Panel bDummy;
        private AdvancedTextBox spsServerTextBox;
        private AdvancedCheckBox useCertificateCheckBox;
        private Button btnFieldValues;
        private OpenFileDialog certificateFileDialog;
        private LinkLabel spsUserLink;
        private Button beCheckSps;
        private RadioButton rbDirectIntegration;
        private RadioButton beSPSForCommon;
        private RadioButton bFullSPIntergration;
        private Panel bFinalSpsSave;
        private Panel bSpsSaveGroup;
        private Label lSpsDocLibName;
        private AdvancedTextBox tbCommonDoclibName;
        private TextBox defaultDocumentsFolderTextBox;
        private AdvancedCheckBox chbCreateNewFolder;
        private AdvancedCheckBox cbUseCustomSpsAspxSite;
        private AdvancedTextBox tbxCustomSpsAspx;
        private AdvancedTextBox rootSiteTextBox;
        private AdvancedComboBox listComboBox;
        private AdvancedCheckBox cbUniquePermisssions;
        private CheckBox bEnableExplorerSession;
        private CheckBox bVersioning;
        private RadLabelElement rtlFinalSpSave;
        private CheckBox cbInsideTabControl;
        private CheckBox cbSpLanguage;
        private CheckBox cbUmLang2;
        private CheckBox cbUseValidateAccessUser;
        private CheckBox cbSecureFolder;

        // Plug-In and security
        private AdvancedCheckBox cbEnablePlugin;
        private LinkLabel pluginUserLink;
        private AdvancedCheckBox bUseSecUserSPS;
        private Button directorySecurityButton;

        // Document Summary and LineItemCount
        private AdvancedCheckBox selectAllEntitiesCheckBox;
        private Panel entitySelectionPanel;
        private AdvancedCheckBox selectAllFoldersCheckBox;
        private Panel folderSelectionPanel;
        private TreeView entitiesTreeView;

        #endregion

        #region Second names of controls (LoadForm calls them so)

        private AdvancedCheckBox cbUseSps { get { return cbEnableSharePointStorage; } }
        private AdvancedCheckBox cbSpsUseFxForDocuments { get { return cbEnableCRMIntegratedSharepoint; } }
        private AdvancedCheckBox cbSeperateByBusBus { get { return cbFieldBasedSharePoint; } }
        private RadioButton rdSpsSaveCrmIntegrated { get { return rbDirectIntegration; } }
        private RadioButton rdSpsSaveFolders { get { return beSPSForCommon; } }
        private RadioButton rdSpsSaveSites { get { return bFullSPIntergration; } }
        private AdvancedCheckBox chbUsePlugin { get { return cbEnablePlugin; } }
        private AdvancedCheckBox chbSetDirectorySecurity { get { return bUseSecUserSPS; } }
        private AdvancedCheckBox chbxSpsSitesUniquePermissions { get { return cbUniquePermisssions; } }
        private AdvancedTextBox spsSitesTextBox { get { return tbCommonDoclibName; } }
        private AdvancedTextBox tbNew { get { return tbxPrintInWordButtonName; } }
        private AdvancedTextBox tbOpen { get { return tbxOpenDocumentsButtonName; } }
        private Panel tbSharepointEntityBasedConfigurationExt { get { return folderSelectionPanel; } }
        private DocumentSummaryTreeView entityTree { get { return tvDocumentSummary; } }
        private bool bIgnoreChanged { get { return passedInit; } }

        #endregion

        private T Place<T>(T control, Control parent, string name, string text, int x, int y, int width) where T : Control
        {
            control.Name = name;
            control.Text = text;
            control.Location = new Point(x, y);
            control.Width = width;
            parent.Controls.Add(control);
            return control;
        }

        private Label Caption(Control parent, string text, int x, int y)
        {
            return Place(new Label { AutoSize = true }, parent, "", text, x, y + 3, 10);
        }

        private Button Action(Control parent, string text, int x, int y, int width, System.EventHandler handler)
        {
            Button button = Place(new Button(), parent, "", text, x, y, width);
            button.Click += handler;
            return button;
        }

        private T Setting<T>(T control, Control parent, string name, string settingName, string text, int x, int y, int width) where T : Control
        {
            Place(control, parent, name, text, x, y, width);
            if (control is AdvancedCheckBox) (control as AdvancedCheckBox).SettingName = settingName;
            else if (control is AdvancedTextBox) (control as AdvancedTextBox).SettingName = settingName;
            else (control as AdvancedComboBox).SettingName = settingName;
            return control;
        }

        private TabPage Page(string text)
        {
            TabPage page = new TabPage(text);
            tabStrip.TabPages.Add(page);
            return page;
        }

        /// <summary>
        /// The controls of the form, on one tab per part of the configuration; every control starts
        /// disabled behind the progress bar until LoadForm has filled it.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();
            Name = "MainForm";
            Text = "DocumentsCorePack Server Config";
            ClientSize = new Size(780, 600);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            ControlBox = false;
            KeyDown += SuppressAltF4;
            FormClosing += OnFormClosing;
            Load += OnMainFormLoad;

            tabStrip = Place(new TabControl(), this, "tabStrip", "", 8, 8, 764);
            tabStrip.Height = 520;
            tabStrip.Enabled = false;
            progressBar = Place(new ProgressBar(), this, "progressBar", "", 8, 538, 480);
            savingLabel = Place(new Label { AutoSize = true }, this, "savingLabel", "Loading settings ...", 8, 566, 10);
            saveButton = Action(this, "Save", 588, 538, 88, SaveAllSettings);
            saveButton.Name = "saveButton";
            saveButton.Enabled = false;
            cancelButton = Action(this, "Close", 684, 538, 88, OnCloseClicked);
            cancelButton.Name = "cancelButton";
            cancelButton.Enabled = false;
            tmrInit = new Timer(components) { Interval = 500 };
            tmrInit.Tick += IncrementProgressBar;
            fbdTemplatesFolder = new FolderBrowserDialog { Description = "Select the folder of the templates to import" };
            fbdTemplateFolder = new OpenFileDialog { Multiselect = true, Filter = "Word templates|*.dot;*.docx;*.docm|All files|*.*" };
            certificateFileDialog = new OpenFileDialog { Filter = "Certificates|*.cer|All files|*.*" };
            folderBrowserDialog = new FolderBrowserDialog();

            // General
            TabPage page = Page("General");
            Caption(page, "Language", 12, 14);
            cbxLanguage = Setting(new AdvancedComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, page, "cbxLanguage", "Language", "", 180, 14, 160);
            Caption(page, "Data source", 12, 44);
            cmbDataSource = Setting(new AdvancedComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, page, "cmbDataSource", "DataSourceType", "", 180, 44, 160);
            cmbDataSource.Items.Add("user-dependent");
            chbDebug = Setting(new AdvancedCheckBox(), page, "chbDebug", "Debug", "Debug log of the web application", 12, 74, 330);
            chbCrm4 = Setting(new AdvancedCheckBox(), page, "chbCrm4", "UseCrm4CompabilityAttributesAndEntities", "CRM 4 compatible attributes and entities", 12, 100, 330);
            disableMailMergeCheckBox = Setting(new AdvancedCheckBox(), page, "disableMailMergeCheckBox", "OverwriteCrmMailMerge", "Disable the CRM Mail Merge", 12, 126, 330);
            rdbSaveTemplatesLocally = Setting(new AdvancedCheckBox(), page, "rdbSaveTemplatesLocally", "SaveTemplatesLocally", "Save templates locally", 12, 152, 330);
            Caption(page, "Names to cut", 12, 184);
            tbxNamesToCut = Setting(new AdvancedTextBox(), page, "tbxNamesToCut", "NamesToCut", "", 180, 184, 560);
            Caption(page, "Replace special characters", 12, 214);
            tbxReplace = Setting(new AdvancedTextBox { Multiline = true, Height = 60 }, page, "tbxReplace", "ReplaceSpecialChars", "", 180, 214, 560);
            Caption(page, "Additional entities", 12, 284);
            additionalEntitiesTextBox = Place(new TextBox { ReadOnly = true }, page, "additionalEntitiesTextBox", "", 180, 284, 460);
            Action(page, "Select ...", 650, 283, 90, OnSelectAdditionalEntitiesClick);
            Caption(page, "Entities not to show", 12, 314);
            entitiesDontShowTextBox = Place(new TextBox { ReadOnly = true }, page, "entitiesDontShowTextBox", "", 180, 314, 460);
            Action(page, "Select ...", 650, 313, 90, OnSelectEntitiesDontShowClick);
            Caption(page, "Templates", 12, 350);
            Action(page, "Import folder ...", 180, 349, 130, ImportTemplatesFromFolder);
            Action(page, "Import files ...", 318, 349, 130, ImportTemplatesFromFiles);
            Action(page, "Export ...", 456, 349, 130, ExportTemplatesToFolder);
            Action(page, "Template filter ...", 594, 349, 146, ShowAdditionalSettingsForm);
            lbSharepointEntityBasedConfigurationExt = Place(new DataGridView { AllowUserToAddRows = false, RowHeadersVisible = false, Height = 70 }, page, "lbSharepointEntityBasedConfigurationExt", "", 180, 380, 560);
            lbSharepointEntityBasedConfigurationExt.Columns.Add(new DataGridViewTextBoxColumn { Name = "clmEntity", HeaderText = "Entity", ReadOnly = true });
            lbSharepointEntityBasedConfigurationExt.Columns.Add(new DataGridViewCheckBoxColumn { Name = "clmSelect", HeaderText = "Filter" });
            lbSharepointEntityBasedConfigurationExt.Columns.Add(new DataGridViewTextBoxColumn { Name = "clmSchemaName", HeaderText = "Schema name", ReadOnly = true });
            lbMetaDataCache = Place(new LinkLabel { AutoSize = true }, page, "lbMetaDataCache", "Update CRM MetadataCache", 12, 462, 10);
            lbMetaDataCache.LinkClicked += SaveMetadataCacheAndRefresh;
            Place(new LinkLabel { AutoSize = true }, page, "", "Blog: configuration", 400, 462, 10).LinkClicked += OpenBelmeTixBlogPost;
            Place(new LinkLabel { AutoSize = true }, page, "", "Blog: templates", 560, 462, 10).LinkClicked += OpenBelmeTixBlogArticle;

            // Print in Word
            page = Page("Print in Word");
            dataGridViewEntities = Place(new DataGridView { AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, Height = 300 }, page, "dataGridViewEntities", "", 12, 12, 730);
            colDisplayNameEntities = new DataGridViewTextBoxColumn { Name = "colDisplayNameEntities", HeaderText = "Entity", ReadOnly = true, Width = 300 };
            colLogicalNameEntities = new DataGridViewTextBoxColumn { Name = "colLogicalNameEntities", HeaderText = "Logical name", ReadOnly = true, Width = 250 };
            colPrintInWordActive = new DataGridViewCheckBoxColumn { Name = "colPrintInWordActive", HeaderText = "Print in Word", Width = 120 };
            dataGridViewEntities.Columns.AddRange(new DataGridViewColumn[] { colDisplayNameEntities, colLogicalNameEntities, colPrintInWordActive });
            Caption(page, "Print button label", 12, 324);
            tbxPrintInWordButtonName = Setting(new AdvancedTextBox(), page, "tbxPrintInWordButtonName", "PrintInWordButtonName", "", 200, 324, 240);
            tbxPrintInWordButtonName.Enter += CaptureOriginalPrintLabel;
            tbxPrintInWordButtonName.Leave += ResetPrintLabels;
            Caption(page, "Open document button label", 12, 354);
            tbxOpenDocumentsButtonName = Setting(new AdvancedTextBox(), page, "tbxOpenDocumentsButtonName", "OpenDocumentButtonName", "", 200, 354, 240);
            tbxOpenDocumentsButtonName.Enter += CaptureOriginalOpenLabel;
            tbxOpenDocumentsButtonName.Leave += ResetOpenDocumentLabel;
            Action(page, "Labels ...", 452, 323, 120, ShowLabelCustomizationForm);
            Action(page, "Advanced buttons ...", 580, 323, 160, EditAdvancedButtons);
            chbShowOpenDocumentsButton = Setting(new AdvancedCheckBox(), page, "chbShowOpenDocumentsButton", "ShowOpenDocumentButton", "Show the Open Document button", 452, 354, 290);
            rdbSupportButtons = Setting(new AdvancedCheckBox(), page, "rdbSupportButtons", "UseSplitButtons", "Split buttons (template menu)", 12, 386, 290);
            rdbNavFlyOut = Setting(new AdvancedCheckBox(), page, "rdbNavFlyOut", "UseFlyoutButtons", "Fly-out menus", 310, 386, 200);
            Caption(page, "File Explorer navigation item", 12, 418);
            tbxFxNavBar = Setting(new AdvancedTextBox(), page, "tbxFxNavBar", "FileExplorerDocumentsNavBarName", "", 200, 418, 240);
            Caption(page, "SharePoint navigation item", 12, 448);
            tbxSpsNavBar = Setting(new AdvancedTextBox(), page, "tbxSpsNavBar", "SharePointDocumentsNavBarName", "", 200, 448, 240);

            // File Explorer
            page = Page("File Explorer");
            cbEnableCRMIntegratedSharepoint = Setting(new AdvancedCheckBox(), page, "cbEnableCRMIntegratedSharepoint", "UseFxForDocuments", "Save documents in the file system (File Explorer)", 12, 12, 400);
            cbEnableCRMIntegratedSharepoint.CheckedChanged += UpdateSettingsControlStates;
            tbDummy = Place(new Panel { Height = 440 }, page, "tbDummy", "", 12, 40, 730);
            Caption(tbDummy, "Default folder", 0, 4);
            localFolderTextBox = Setting(new AdvancedTextBox(), tbDummy, "localFolderTextBox", "FileExplorerDocumentsDefaultFolder", "", 180, 4, 440);
            Action(tbDummy, "Browse ...", 630, 3, 90, OnBrowseLocalFolderClick);
            Action(tbDummy, "Entities ...", 0, 40, 170, OnSelectFileExplorerEntitiesClick);
            Action(tbDummy, "Display attribute ...", 180, 40, 170, OnSelectDisplayAttributeClick);
            Place(new LinkLabel { AutoSize = true }, tbDummy, "", "Subfolders ...", 370, 45, 10).LinkClicked += EditSubFolderSettings;
            cbFieldBasedSharePoint = Setting(new AdvancedCheckBox(), tbDummy, "cbFieldBasedSharePoint", "FxSeparateByBusinessUnit", "Separate by business unit", 0, 80, 300);
            cbFieldBasedSharePoint.CheckedChanged += UpdateSettingsControlStates;
            bFxBu = Action(tbDummy, "Business unit folders ...", 0, 110, 200, EditBusinessUnitFolders);
            bFxBu.Name = "bFxBu";
            bFieldOrFxUserMapping = Action(tbDummy, "Entity folders ...", 210, 110, 200, OnSelectFxEntitySpecificFoldersClick);
            bFieldOrFxUserMapping.Name = "bFieldOrFxUserMapping";
            bcbAutoTemplate = Place(new CheckBox(), tbDummy, "bcbAutoTemplate", "Automatic template", 0, 150, 300);
            rtlbFxSaveOnDesktopInUserDesktop = Place(new RadLabelElement { AutoSize = true }, tbDummy, "rtlbFxSaveOnDesktopInUserDesktop", "Save on the user's desktop", 0, 180, 10);
            rtlbFxDontSaveInSameDesktop = Place(new RadLabelElement { AutoSize = true }, tbDummy, "rtlbFxDontSaveInSameDesktop", "Do not save in the same desktop", 0, 204, 10);
            rtlFxUserBusinessUnitMapping = Place(new RadLabelElement { AutoSize = true }, tbDummy, "rtlFxUserBusinessUnitMapping", "User to business unit mapping", 0, 228, 10);
            uiEntityCsv = Place(new RadLabelElement { AutoSize = true }, tbDummy, "uiEntityCsv", "Entity CSV", 0, 252, 10);
            uiEntityCsv.Click += OnPlaceholderClick;

            // SharePoint
            page = Page("SharePoint");
            cbEnableSharePointStorage = Setting(new AdvancedCheckBox(), page, "cbEnableSharePointStorage", "UseSpsForDocuments", "Save documents in SharePoint", 12, 12, 300);
            cbEnableSharePointStorage.CheckedChanged += UpdateSettingsControlStates;
            bDummy = Place(new Panel { Height = 450 }, page, "bDummy", "", 12, 38, 730);
            rbDirectIntegration = Place(new RadioButton(), bDummy, "rbDirectIntegration", "CRM integrated SharePoint", 0, 0, 220);
            beSPSForCommon = Place(new RadioButton(), bDummy, "beSPSForCommon", "Folders (UploadFile web service)", 230, 0, 240);
            bFullSPIntergration = Place(new RadioButton(), bDummy, "bFullSPIntergration", "Sites (UploadFile web service)", 480, 0, 240);
            rbDirectIntegration.CheckedChanged += UpdateSettingsControlStates;
            beSPSForCommon.CheckedChanged += UpdateSettingsControlStates;
            bFullSPIntergration.CheckedChanged += UpdateSettingsControlStates;
            Caption(bDummy, "Server", 0, 30);
            spsServerTextBox = Setting(new AdvancedTextBox(), bDummy, "tbSpServer", "SPSServerName", "", 120, 30, 260);
            spsServerTextBox.Leave += StripServerPrefix;
            spsServerTextBox.Click += OnChangeSharePointServerClick;
            beCheckSps = Action(bDummy, "Check", 390, 29, 80, UpdateSettingsControlStates);
            beCheckSps.Name = "beCheckSps";
            useCertificateCheckBox = Setting(new AdvancedCheckBox(), bDummy, "useCertificateCheckBox", "SpsHttps", "https", 480, 30, 70);
            useCertificateCheckBox.CheckedChanged += UpdateSettingsControlStates;
            btnFieldValues = Action(bDummy, "Certificate ...", 560, 29, 110, OnBrowseCertificateClick);
            btnFieldValues.Name = "btnFieldValues";
            Caption(bDummy, "User", 0, 60);
            spsUserLink = Place(new LinkLabel { AutoSize = true }, bDummy, "spsUserLink", "No user specified", 120, 63, 10);
            spsUserLink.LinkClicked += OnSpsUserLinkClicked;
            bFinalSpsSave = Place(new Panel { Height = 360 }, bDummy, "bFinalSpsSave", "", 0, 88, 730);
            Action(bFinalSpsSave, "SharePoint entities ...", 0, 0, 170, OnSelectSharePointEntitiesClick);
            Action(bFinalSpsSave, "New folder per record ...", 180, 0, 170, OnSelectNewFolderForEntitiesClick);
            chbCreateNewFolder = Setting(new AdvancedCheckBox(), bFinalSpsSave, "chbCreateNewFolder", "SpsNewFolderForEachRowDefault", "New folder per record", 360, 2, 200);
            bEnableExplorerSession = Place(new CheckBox(), bFinalSpsSave, "bEnableExplorerSession", "Explorer session", 0, 32, 160);
            bVersioning = Place(new CheckBox(), bFinalSpsSave, "bVersioning", "Versioning", 170, 32, 120);
            cbInsideTabControl = Place(new CheckBox(), bFinalSpsSave, "cbInsideTabControl", "Documents inside a tab", 300, 32, 200);
            rtlFinalSpSave = Place(new RadLabelElement { AutoSize = true }, bFinalSpsSave, "rtlFinalSpSave", "Final saving on SharePoint", 510, 36, 10);
            cbSpLanguage = Place(new CheckBox(), bFinalSpsSave, "cbSpLanguage", "SharePoint language", 0, 58, 160);
            cbSpLanguage.CheckedChanged += UncheckDependentOnParentOff;
            cbUmLang2 = Place(new CheckBox(), bFinalSpsSave, "cbUmLang2", "User language", 170, 58, 160);
            cbUmLang2.CheckedChanged += CheckParentWhenDependentChecked;
            cbUseValidateAccessUser = Place(new CheckBox(), bFinalSpsSave, "cbUseValidateAccessUser", "Validate access user", 340, 58, 170);
            cbUseValidateAccessUser.CheckedChanged += UpdateSettingsControlStates;
            cbSecureFolder = Place(new CheckBox(), bFinalSpsSave, "cbSecureFolder", "Secure folder", 520, 58, 140);
            bSpsSaveGroup = Place(new Panel { Height = 270 }, bFinalSpsSave, "bSpsSaveGroup", "", 0, 86, 730);
            Caption(bSpsSaveGroup, "Default documents folder", 0, 0);
            defaultDocumentsFolderTextBox = Place(new TextBox { ReadOnly = true }, bSpsSaveGroup, "defaultDocumentsFolderTextBox", "", 180, 0, 380);
            Action(bSpsSaveGroup, "Select ...", 570, -1, 90, OnSelectDefaultDocumentsFolderClick);
            Action(bSpsSaveGroup, "Entity folders ...", 180, 28, 170, OnSelectFolderForEntitiesClick);
            lSpsDocLibName = Caption(bSpsSaveGroup, "Document library name", 0, 60);
            lSpsDocLibName.Name = "lSpsDocLibName";
            tbCommonDoclibName = Setting(new AdvancedTextBox(), bSpsSaveGroup, "tbCommonDoclibName", "SpsSitesDocumentLibraryName", "", 180, 60, 200);
            cbUseCustomSpsAspxSite = Setting(new AdvancedCheckBox(), bSpsSaveGroup, "cbUseCustomSpsAspxSite", "UseCustomSpsAspxSite", "Own ASPX page", 0, 90, 170);
            tbxCustomSpsAspx = Setting(new AdvancedTextBox(), bSpsSaveGroup, "tbxCustomSpsAspx", "SpsCustomAspxFile", "", 180, 90, 380);
            Caption(bSpsSaveGroup, "Root site", 0, 122);
            rootSiteTextBox = Setting(new AdvancedTextBox(), bSpsSaveGroup, "rootSiteTextBox", "SpsSitesRootSite", "", 180, 122, 380);
            Action(bSpsSaveGroup, "Select ...", 570, 121, 90, PickRootDocumentSite);
            Caption(bSpsSaveGroup, "Site template", 0, 152);
            listComboBox = Setting(new AdvancedComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, bSpsSaveGroup, "listComboBox", "SpsSitesRootTemplate", "", 180, 152, 380);
            Action(bSpsSaveGroup, "Refresh", 570, 151, 90, RefreshSharePointTemplates);
            cbUniquePermisssions = Setting(new AdvancedCheckBox(), bSpsSaveGroup, "cbUniquePermisssions", "UseUniquePermissions", "Unique permissions", 0, 184, 170);
            Action(bSpsSaveGroup, "Entity sites ...", 180, 182, 150, EditEntitySpecificSites);
            Action(bSpsSaveGroup, "Relationships ...", 340, 182, 150, EditEntityRelationships);
            Action(bSpsSaveGroup, "Site names ...", 500, 182, 150, EditEntitySiteNames);

            // Plug-In and security
            page = Page("Plug-In and Security");
            cbEnablePlugin = Setting(new AdvancedCheckBox(), page, "cbEnablePlugin", "UsePlugin", "Create folders with the CRM plug-in", 12, 12, 300);
            cbEnablePlugin.CheckedChanged += UpdateSettingsControlStates;
            Caption(page, "Plug-in user", 30, 40);
            pluginUserLink = Place(new LinkLabel { AutoSize = true }, page, "pluginUserLink", "", 180, 43, 10);
            pluginUserLink.LinkClicked += OnPluginUserLinkClicked;
            bUseSecUserSPS = Setting(new AdvancedCheckBox(), page, "bUseSecUserSPS", "UseDirectorySecurity", "Set directory security", 12, 80, 300);
            bUseSecUserSPS.CheckedChanged += UpdateSettingsControlStates;
            Caption(page, "Security user", 30, 110);
            directorySecurityButton = Action(page, "", 180, 108, 240, OnDirectorySecurityButtonClicked);
            directorySecurityButton.Name = "btnDirSecUser";
            Setting(new AdvancedCheckBox(), page, "cbCreateAllFolders", "CreateAllFolders", "Create the folders of all existing records on save", 12, 150, 400);

            // Document Summary
            page = Page("Document Summary");
            selectAllEntitiesCheckBox = Setting(new AdvancedCheckBox(), page, "selectAllEntitiesCheckBox", "UseDocumentSummary", "Use the document summary (select all)", 12, 12, 330);
            selectAllEntitiesCheckBox.Click += SelectAllEntities;
            selectAllEntitiesCheckBox.CheckedChanged += UpdateSettingsControlStates;
            entitySelectionPanel = Place(new Panel { Height = 440 }, page, "entitySelectionPanel", "", 12, 40, 730);
            tvDocumentSummary = Place(new DocumentSummaryTreeView { CheckBoxes = true, Height = 400 }, entitySelectionPanel, "entityTree", "", 0, 0, 730);
            tvDocumentSummary.AfterCheck += OnEntityAfterCheck;
            tvDocumentSummary.BeforeCheck += CancelCrimsonNodeCheck;
            tvDocumentSummary.BeforeExpand += CancelCrimsonNodeExpand;
            tvDocumentSummary.BeforeSelect += CancelCrimsonNodeSelect;
            tvDocumentSummary.NodeMouseClick += HandleTreeNodeMouseClick;
            Action(entitySelectionPanel, "Display attributes ...", 0, 408, 170, EditDisplayAttributes);

            // LineItemCount
            page = Page("LineItemCount");
            selectAllFoldersCheckBox = Setting(new AdvancedCheckBox(), page, "selectAllFoldersCheckBox", "UseLineItemCount", "Use LineItemCount (select all)", 12, 12, 330);
            selectAllFoldersCheckBox.Click += SelectAllFolders;
            selectAllFoldersCheckBox.CheckedChanged += UpdateSettingsControlStates;
            folderSelectionPanel = Place(new Panel { Height = 440 }, page, "folderSelectionPanel", "", 12, 40, 730);
            entitiesTreeView = Place(new TreeView { CheckBoxes = true, Height = 400 }, folderSelectionPanel, "entitiesTreeView", "", 0, 0, 730);
            entitiesTreeView.AfterCheck += OnFolderAfterCheck;
            Action(folderSelectionPanel, "LineItemCount ...", 0, 408, 170, RunLineItemCount);

            ResumeLayout(false);
            PerformLayout();
        }
    }
}
