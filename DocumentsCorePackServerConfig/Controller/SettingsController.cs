/*
 * Keeps the server setup's configuration state in one shared SettingsController object. Callers
 * reach it through Instance, which creates it on first access, and Reset discards it so the next
 * access starts from a fresh object with every field back at its initial value. The fields pair
 * typed Setting objects, each built with a string such as "OverwriteCRM" or "SPSServerName", with
 * AdvancedList and AdvancedDictionary collections for per-entity data. They are grouped into
 * install-time, configuration-time and ribbon regions. Progress is reported through the
 * UpdateProgress event via UpdateProgressMethod, and further events announce loading, saving,
 * unmet save requirements and failed template imports to subscribers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Services.Protocols;
using System.Xml;
using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Classes.Enums;
using ALVORIA.CrmDataProvider.Crm5.Solutions;
using ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses;
using ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses.RuleDefinitions;
using ALVORIA.CrmDataProvider.Forms;

namespace DocumentsCorePackServerConfig.Controller
{
    public partial class SettingsController
    {
        /// <summary>
        /// The constructor is private, so code outside this class cannot create a second
        /// controller; every consumer goes through Instance and so shares the same settings fields.
        /// </summary>
        private SettingsController()
        { }

        #region Singleton

        /// <summary>
        /// a variable to store the instance in the singleton
        /// </summary>
        private static SettingsController _instance;

        /// <summary>
        /// a static instance of the settings, to access as a singleton
        /// </summary>
        public static SettingsController Instance
        {
            get
            {
                // The object is built only on the first read, and again on the first read after
                // Reset. Callers that kept a reference from before a Reset still hold the old
                // object, while later callers get a new one with default settings.
                if (_instance == null)
                {
                    _instance = new SettingsController();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Public and static, so any caller can throw away the current configuration state at any
        /// time.
        /// </summary>
        public static void Reset()
        {
            // Clearing the static field does not change the existing object. Its values and event
            // subscribers stay on it and are not carried over to the instance that Instance
            // creates next.
            _instance = null;
        }
        #endregion

        #region Constants and global variables
        private const string SOLUTIONNAME = "DocumentsCorePack";
        /// <summary>
        /// The grid, subgrid and form button identifiers and the open-document identifier below all
        /// end in a period, unlike the other string constants here.
        /// </summary>
        private const string PRINTINWORDBUTTONGRIDID = "belmetix.dcp.grid.printinword.";
        private const string PRINTINWORDBUTTONSUBGRIDID = "belmetix.dcp.subgrid.printinword.";
        private const string PRINTINWORDBUTTONFORMID = "belmetix.dcp.form.printinword.";
        private const string OPENDOCUMENTBUTTONFORMID = "belmetix.dcp.form.opendocument.";
        public const string DEFAULT_VALUE_STRING = "(default)";
        /// <summary>
        /// These are public constants, so other code can refer to the navigation bar item names and
        /// the ribbon library and command names directly, without going through Instance.
        /// </summary>
        public const string FXDOCUMENTSNAVBARITEMNAME = "alvoria_navFileExplorer2011";
        public const string SPSDOCUMENTSNAVBARITEMNAME = "alvoria_navSharePoint2011";
        public const string DOCSUMNAVBARITEMNAME = "alvoria_navDocumentSummary2011";
        /// <summary>
        /// The "$webresource:" prefix is the form Dynamics CRM ribbon definitions use to refer to a
        /// web resource by name.
        /// </summary>
        public const string RibbonExtensionLibrary = "$webresource:alvoria_dcp_js_templatebutton";
        public const string RibbonFillMenuCommand = "alvoriaDcpTemplateButton.DynamicMenuDCPTemplate";
        public const string RibbonClickMenuItemCommand = "alvoria.commands.alvoriaDcpTemplateButton.OnClickMenuItem";
        private MsCrmExportedSolution exportedSolution;
        /// <summary>
        /// These are flag enums combined with bitwise OR. The grid value starts with AtLeastOne and
        /// OrganizationOwned, and the form value on the next line starts with OrganizationOwned and
        /// MobileExpress, so the two sets share only OrganizationOwned.
        /// </summary>
        private eEnableRoles gridEnableRoles = eEnableRoles.AtLeastOne | eEnableRoles.OrganizationOwned;
        private eEnableRoles formEnableRoles = eEnableRoles.OrganizationOwned | eEnableRoles.MobileExpress;
        /// <summary>
        /// Both display-role fields start with only the Web flag set.
        /// </summary>
        private eDisplayRoles gridDisplayRoles = eDisplayRoles.Web;
        private eDisplayRoles formDisplayRoles = eDisplayRoles.Web;
        #endregion
        #region During Install
        //reference datastructures from server (no need to store folders and sharepoint lists)
        private AdvancedDictionary<string, string> spsSitesRelations = new AdvancedDictionary<string, string>();
        /// <summary>
        /// Every collection field is created by its initializer, so on a fresh instance, including
        /// one made after Reset, none of them is null; they start out empty.
        /// </summary>
        private AdvancedDictionary<string, string> spsSitesEntityName = new AdvancedDictionary<string, string>();
        //Crm servers and plugin settings
        private Setting<bool?> overwriteCrmMailMerge = new Setting<bool?>("OverwriteCRM");
        private Setting<bool?> createAllFolders = new Setting<bool?>("");
        private Setting<string> language = new Setting<string>("Language");
        private Setting<string> dataSourceType = new Setting<string>("DataSourceType");
        private Setting<string> spsServerName = new Setting<string>("SPSServerName");
        private Setting<bool?> spsHttps = new Setting<bool?>("spshttps");
        private Setting<string> spsServerCertificate = new Setting<string>("SPSServerCer");
        private Setting<bool?> useFxForDocuments = new Setting<bool?>("usefxfordocuments");
        private Setting<bool?> saveTemplatesLocally = new Setting<bool?>("SaveTemplatesLocally");
        private Setting<string> namesToCut = new Setting<string>("NamesToCut");
        private Setting<string> replaceSpecialChars = new Setting<string>("ReplaceSpecialChars");
        private AdvancedList<string> additionalEntities = new AdvancedList<string>();
        private AdvancedList<string> entitiesDontShow = new AdvancedList<string>();
        //sps server settings
        private Setting<bool?> spsNewFolderForEachRowDefault = new Setting<bool?>("SPSnewFolderForEachRowDefault");
        private Setting<string> fileExplorerDocumentsDefaultFolder = new Setting<string>("FxDocumentsDefaultFolder");
        private Setting<string> spsDocumentsDefaultFolder = new Setting<string>("SPSDocumentsDefaultFolder");
        private Setting<string> spsDocumentsDefaultListId = new Setting<string>("SPSDocumentsDefaultListID");
        private Setting<string> spsDocumentsDefaultListInternalName = new Setting<string>("SPSDocumentsDefaultListInternalName");
        private Setting<string> spsDocumentsDefaultList = new Setting<string>("SPSDocumentsDefaultList");
        private Setting<string> spsDocumentsDefaultSite = new Setting<string>("SPSDocumentsDefaultSite");
        /// <summary>
        /// This is the only Setting field typed SpsSaveMethod; every other Setting here uses
        /// nullable bool, string or XmlDocument.
        /// </summary>
        private Setting<SpsSaveMethod> spsSaveMethod = new Setting<SpsSaveMethod>("SPSSaveMethod");
        private Setting<string> spsSitesRootSite = new Setting<string>("SPSSitesRootSite");
        private Setting<string> spsSitesRootTemplate = new Setting<string>("SPSSitesRootTemplate");
        private Setting<string> spsSitesDocLibName = new Setting<string>("SPSSitesDocLibName");
        private AdvancedList<string> spsNewFolderForEntitiesDefault = new AdvancedList<string>();
        private AdvancedList<string> spsNewFolderForEntitiesSelected = new AdvancedList<string>();
        private AdvancedList<string> spsNewFolderForEntitiesNotSelected = new AdvancedList<string>();
        //save method
        private AdvancedList<EntitySubfolderSetting> subFolderSettings = new AdvancedList<EntitySubfolderSetting>();
        //advanced button settings
        private AdvancedList<KeyValuePair<string, AdvancedButtonSettings2>> advancedButtonSettings = new AdvancedList<KeyValuePair<string, AdvancedButtonSettings2>>();
        /// <summary>
        /// The SharePoint folder locations, the file explorer folders and the site configuration
        /// helpers are keyed by string, while the business-unit folder map below is keyed by Guid.
        /// </summary>
        private AdvancedDictionary<string, ListLocation> spsFolderEntitySpecificFolders = new AdvancedDictionary<string, ListLocation>();
        private Setting<bool?> fxSeparateByBusinessUnit = new Setting<bool?>("FXSeparateByBu");
        private AdvancedDictionary<string, string> fxEntitySpecificFolders = new AdvancedDictionary<string, string>();
        private AdvancedDictionary<Guid, string> fxBusinessUnitSpecificFolders = new AdvancedDictionary<Guid, string>();
        private AdvancedDictionary<string, EntitySpecificSiteConfigurationHelper> spsSitesEntitySpecificConfig = new AdvancedDictionary<string, EntitySpecificSiteConfigurationHelper>();
        private Setting<string> spsCustomAspxFile = new Setting<string>("SPSASPXSite");
        //saving method
        private Setting<bool?> useCustomSpsAspxSite = new Setting<bool?>("UseCustomSpsAspxSite");
        private Setting<bool?> useSpsForDocuments = new Setting<bool?>("UseSpsForDocuments");
        private Setting<bool?> useUniquePermissions = new Setting<bool?>("UseUniquePermissions");
        private Setting<bool?> useDocumentSummary = new Setting<bool?>("UseDocumentSummary");
        private Setting<bool?> useLineItemCount = new Setting<bool?>("UseLineItemCount");
        //plugin
        private Setting<string> spsUser = new Setting<string>("SPSUser");
        /// <summary>
        /// Credentials for SharePoint, the plugin and directory security are each kept as separate
        /// user, password and domain settings of type string.
        /// </summary>
        private Setting<string> spsPassword = new Setting<string>("SPSPassword");
        private Setting<string> spsDomain = new Setting<string>("SPSDomain");
        private Setting<bool?> usePlugin = new Setting<bool?>("UsePlugin");
        private Setting<string> pluginUser = new Setting<string>("PluginUser");
        private Setting<string> pluginPassword = new Setting<string>("PluginPassword");
        private Setting<string> pluginDomain = new Setting<string>("PluginDomain");
        private Setting<bool?> useDirectorySecurity = new Setting<bool?>("UseDirSec");
        private Setting<string> directorySecurityUser = new Setting<string>("DirSecUser");
        private Setting<string> directorySecurityDomain = new Setting<string>("DirSecDomain");
        private Setting<string> directorySecurityPassword = new Setting<string>("DirSecPassword");
        //debug
        private Setting<bool?> debug = new Setting<bool?>();
        #endregion
        #region During Config
        //print in word button
        private Setting<string> printInWordButtonName = new Setting<string>("PrintInWordButtonName");
        private Setting<bool?> useSplitButtons = new Setting<bool?>("UseSplitButtons");
        private Setting<bool?> useFlyoutButtons = new Setting<bool?>("UseFlyoutButtons");
        private AdvancedList<string> printInWordButtonEntities = new AdvancedList<string>();
        /// <summary>
        /// These two settings hold whole XmlDocument values rather than single values;
        /// documentSummarySettings below also stores one XmlDocument per string key.
        /// </summary>
        private Setting<XmlDocument> lineItemCountSettings = new Setting<XmlDocument>("LineItemCountXML");
        private Setting<XmlDocument> navigationItemsSettings = new Setting<XmlDocument>("NavigationItems");
        private Setting<string> fileExplorerDocumentsNavBarName = new Setting<string>("FileExplorerDocumentsNavBarName");
        private Setting<string> sharePointDocumentsNavBarName = new Setting<string>("SharePointDocumentsNavBarName");
        private Setting<string> openDocumentButtonName = new Setting<string>("OpenDocumentButtonName");
        private Setting<bool?> showOpenDocumentButton = new Setting<bool?>("ShowOpenDocumentButton");
        private AdvancedList<string> fileExplorerDocumentsEntities = new AdvancedList<string>();
        private AdvancedList<string> sharePointDocumentsEntities = new AdvancedList<string>();
        private AdvancedDictionary<string, string> folderDisplayAttribute = new AdvancedDictionary<string, string>();
        private AdvancedDictionary<string, string> documentSummaryDisplayAttribute = new AdvancedDictionary<string, string>();
        private AdvancedDictionary<string, XmlDocument> documentSummarySettings = new AdvancedDictionary<string, XmlDocument>();
        private Setting<bool?> useCrm4CompabilityAttributesAndEntities = new Setting<bool?>("UseCrm4CompabilityAttributesAndEntities");
        private Setting<bool?> useSilverLightTemplateViewer = new Setting<bool?>("UseSilverLightTemplateViewer");
        #endregion
        #region Ribbon

        #region Events raised during this process
        /// <summary>
        /// Loading and saving each have a pair of events: the success event carries plain EventArgs
        /// and the failure event carries ErrorEventArgs.
        /// </summary>
        public event EventHandler SettingsLoaded;
        public event EventHandler<ErrorEventArgs> SettingsNotLoaded;
        public event EventHandler SettingsSaved;
        public event EventHandler<ErrorEventArgs> SettingsNotSaved;
        /// <summary>
        /// Is raised when progress has been made or started
        /// </summary>
        public event EventHandler<ProgressEventArgs> UpdateProgress;
        /// <summary>
        /// This Event is raised whenever there are missing requirements to save the configuration on the server
        /// </summary>
        public event EventHandler<ListErrorEventArgs> SaveRequirementsNotFulfilled;
        /// <summary>
        /// This Event is raised whenever there are errors in importing the template-library
        /// </summary>
        public event EventHandler<FailedTemplatesEventArgs> TemplateImportFailed;
        /// <summary>
        /// This public field has no initializer, so it stays null until something assigns it.
        /// </summary>
        public FrmRibbonRessourceEditor frse;
        #endregion Events raised during this process

        /// <summary>
        /// This functions raises the update-message with params (message, true)
        /// </summary>
        /// <param name="message"></param>
        private void UpdateProgressMethod(string message)
        {
            // Every message sent through this overload also asks the progress bar to move.
            UpdateProgressMethod(message, true);
        }

        /// <summary>
        /// This method actually raises the UpdateProgress event
        /// </summary>
        /// <param name="message">message to show with the event</param>
        /// <param name="moveProgressBar">indicates whether the progress bar is to be moved</param>
        private void UpdateProgressMethod(string message, bool moveProgressBar)
        {
            // An event with no subscribers is null, and invoking it without this check would throw
            // NullReferenceException. With the check, progress messages are simply dropped when
            // nobody listens.
            if (UpdateProgress != null)
            {
                // The sender is the controller itself, and the arguments carry both the text and
                // the move flag. For example, UpdateProgressMethod("x") reaches handlers as a
                // ProgressEventArgs built from ("x", true).
                UpdateProgress(this, new ProgressEventArgs(message, moveProgressBar));
            }
        }

        #endregion
    }
}
