/*
 * Declares the members and disposal logic of a WinForms Form whose definition is split across
 * partial class files. It defines a few string and integer constants and Win32 entry points from
 * user32 and kernel32. Those entry points locate, inspect, restore and bring forward top-level
 * windows, and read the Windows directory. Most fields reference the form's controls: standard
 * WinForms controls, Telerik tab strip, split button and menu items, and the Advanced* text, check
 * and combo box types. A few plain fields hold state: an UploadFile reference, a counter and four
 * bool flags. Dispose frees the components container before passing control to the base Form.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Serialization;
using Crm = Microsoft.Xrm.Sdk;

using Telerik.WinControls.UI;

using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.UploadFileSvc;

namespace DocumentsCorePackServerConfig.Forms
{
    public partial class MainForm : Form
    {
        #region Constants

        /// <summary>
        /// This caption and the one below are a pair of user-facing link captions: one for a
        /// SharePoint location, one for a File Explorer location.
        /// </summary>
        private const string SP_DRIVE_CAPTION = "SharePoint link to merged document";
        private const string FILE_DRIVE_CAPTION = "File Explorer link to merged document";
        private const string LINE_ITEM_IFRAME = "alvoria_LineItemIFrame";

        /// <summary>
        /// Plain integer codes kept as named constants so comparisons elsewhere avoid bare
        /// literals; their values must not change without updating every place that compares
        /// against them.
        /// </summary>
        private const int CONFIG_NOT_UPDATE = 1;
        private const int CONFIG_INLINE_SCRIPT = 9;

        #endregion Constants

        #region DLL Import

        /// <summary>
        /// Makes the given window the foreground window; returns false when Windows refuses the
        /// change.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        /// <summary>
        /// Returns the id of the thread that created the window; passing IntPtr.Zero as ProcessId
        /// skips reporting the process id.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);
        /// <summary>
        /// Attaches the input processing of one thread to another when fAttach is nonzero and
        /// detaches it when fAttach is zero; attachments should be undone with a second call.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);
        /// <summary>
        /// True when the window is minimized.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);
        /// <summary>
        /// True when the window is maximized.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool IsZoomed(IntPtr hWnd);
        /// <summary>
        /// Posts a show-state request to the window's thread and returns without waiting for that
        /// thread to handle it.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Either argument may be null to match any class or any title; the result is IntPtr.Zero
        /// when no top-level window matches.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// ANSI variant: fills dirName and returns the number of characters copied. If size is too
        /// small it returns the required size instead, and it returns 0 on failure, so callers must
        /// compare the result against size.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetWindowsDirectoryA(System.Text.StringBuilder dirName, int size);

        #endregion DLL Import

        #region Attributes

        /// <summary>
        /// Control references; they stay null until the designer initialisation code in the other
        /// partial file creates them.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridViewCopyMapping;
        private AdvancedTextBox atbMSCRMFolderFilter;
        private Label lFolderFilter;
        private Label lApplicableFields;
        private RadTabStrip tsService;
        private TabItem tiServiceConfiguration;
        private TabItem tiMappingFolders;
        private TabItem tiDefaultMapping;
        private TabItem tiSharePointOffline;
        private TabItem tiUploadFile;
        private TabItem tiTestAutoCover;
        private TabItem tiPDFGenerator;
        private Label lMSCRMTextFilter;
        private Label lMSCRMMailboxName;
        private Label lMSCRMUnrestrictedFolder;
        private Label lMSCRMUser;
        private AdvancedCheckBox chkConfigureMappingApplicableFieldOnly;
        private AdvancedTextBox atbMSCRMTextFilter;
        private AdvancedTextBox atbMSCRMMailboxName;
        private Label lMSCRMFilter;
        private AdvancedTextBox atbMSCRMUnrestrictedFolder;
        private AdvancedComboBox cbMSCRMUser;
        private FolderBrowserDialog folderBrowserDialog;
        private Label lLogLevel;
        private AdvancedCheckBox chkConfigureMappingExchangeOnly;
        private Label lMSCRMAbstract;
        private TextBox txtUploadFileMSCRMServer;
        private TextBox txtUploadFileSource;
        private Label lUploadFileMSCRMServer;
        private Button btnUploadFileBrowse;
        private Button btnUploadFileUpload;
        private Label lUploadFileSource;
        private Label lUploadFileCaption;
        private GroupBox gbSharepoint;
        private Button btnSelectTemplateFolder;
        private Label lFolderTemplate;
        private Button button1;
        private TextBox textBox1;
        private Label lFolderTemplate2;
        private Button btnSelectDestinationSPFolder;
        private AdvancedCheckBox chkTemplateNumberCrmFolder;
        private Label lFolderTemplateInfo;
        private AdvancedCheckBox chkPrependC;
        private Label lblRegarding;
        private AdvancedCheckBox chkUsedRegarding;
        /// <summary>
        /// Container for designer-created non-visual components; Dispose below disposes it together
        /// with everything it holds.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private AdvancedCheckBox chkSPToCheckOutFileAure;
        private GroupBox gbAutoCoverLetters;
        private Button btnUploadToSharepoint;
        private Label lblMaxRetryCnt;
        private Button btnConfigViewer;
        private AdvancedTextBox atbMaxRetryCnt;
        private Label label4;
        private Label lblEarchiveSkipRegardingTyes;
        private Button btnDelGenHdlrCfg;
        private GroupBox gbConnectionStatus;
        private System.Windows.Forms.Label lblConnectionStatus;
        private Button btnTestConnection;
        private OpenFileDialog openFileDialog1;
        private Button btnFERootUrl;
        private AdvancedCheckBox chkUseAccountDocumentUrl;
        private DocumentSummaryTreeView tvDocumentSummary;
        private AdvancedCheckBox chkFEAddHyperLinkColumns;
        private Label label1;
        private Button btnFERootBrowse;
        private Button btnSelectDestinationFEFolder;
        private Button btnFERootScaneFolders;
        private Button btnDefMapTestRefresh;
        private TreeView tvFERoot;
        private Button btnFERootRefresh;
        private AdvancedCheckBox chkFEUseFolderTemplate;
        private Label label2;
        private Button btnSPUploadSyncStart;
        private Button btnSPUploadSyncStop;
        private Button btnSPUploadSyncBrowse;
        private GroupBox gbCdEMail;
        private Label lblCdEClearEncryptComErrors;
        private LinkLabel linkLabelCdEClearEncryptComErrors;
        private AdvancedCheckBox chkCdEClearEncryptComErrors;
        private Label lblClearEncryptComErrors;
        private AdvancedCheckBox chkClearEncryptComErrors;
        private GroupBox gbEarchive;
        private LinkLabel linkLabelEarchiveExchOverrideServer;
        private Label lblEarchiveExchOverrideServer;
        private Label lblEarchiveInfo;
        private Button btnEarchiveTest;
        private Button btnEarchiveBrowse;
        private LinkLabel linkLabelMaxRetryCnt;
        private AdvancedComboBox cbEarchiveDestFolderType;
        private Label lblEarchiveDestFolderType;
        private GroupBox gbMultiThreading;
        private Label lblVirtualThreads;
        private LinkLabel linkLabelVirtualThreads;
        private Label lblSPUploadesSync;
        private Label lblAutoCoverLetters;
        private AdvancedCheckBox chkAutoCoverLetters;
        private AdvancedCheckBox chkAutoCoverLettersPdf;
        private Button btnAutoCoverTest;
        private Button btnAutoCoverBrowse;
        private RadioButton rbAutoCoverWord;
        private RadioButton rbAutoCoverPdf;
        private GroupBox gbPdfGenerator;
        private Panel pnlPdfGenerator;
        private Button btnPdfGeneratorBrowse;
        private AdvancedTextBox atbPdfGeneratorPath;
        private Label lblPdfGeneratorPath;
        private Button btnPdfGeneratorTest;
        private AdvancedComboBox cbPdfGeneratorType;
        private Label lblPdfGeneratorType;
        private AdvancedTextBox atbPdfGeneratorTimeout;
        private Label lblPdfGeneratorTimeout;
        private Button btnPdfGeneratorSave;
        private Label lblTestAutoCoverTemplate;
        private Button btnTestAutoCoverTemplate;
        private Label lblTestAutoCoverRecord;
        private Button btnTestAutoCoverRecord;
        private Label lblDefaultMapping;
        private GroupBox gbDefaultMapping;
        private AdvancedCheckBox chkDefaultMappingEnabled;
        private AdvancedTextBox atbDefaultMappingFolder;
        private Label lblDefaultMappingFolder;
        private Button btnDefaultMappingBrowse;
        private AdvancedCheckBox chkDefaultMappingCreateFolder;
        private Button btnDefaultMappingSave;
        private Button btnCopyMappingAdd;
        /// <summary>
        /// Column objects for a DataGridView; the checkbox column holds a boolean-style value per
        /// row, the other two hold text.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn mappingFolderName;
        private System.Windows.Forms.DataGridViewCheckBoxColumn mappingEnabled;
        private System.Windows.Forms.DataGridViewTextBoxColumn dateTimeMask;
        private Label lblStatusBarMessage;
        private ProgressBar pbUploadSync;
        /// <summary>
        /// Resolves to System.Windows.Forms.Timer, so its Tick events run on the UI thread and can
        /// touch controls directly.
        /// </summary>
        private Timer timer1;
        private AdvancedTextBox atbMultiThreadingUploads;
        private Label lblMultiThreadingUploads;
        private AdvancedTextBox atbWCFMaxRetryCount;
        private Label lblWCFMaxRetryCount;
        private AdvancedCheckBox chkWCFRetryEnabled;
        private AdvancedTextBox atbMultiThreadingRetryCount;
        private Label lblMultiThreadingRetryCount;
        private AdvancedCheckBox chkMultiThreadingEnabled;
        private OpenFileDialog ofdPdfGenerator;
        private FolderBrowserDialog fbdSPUploadSync;
        /// <summary>
        /// Telerik split button whose two menu items are declared as separate fields so each can
        /// get its own click handler.
        /// </summary>
        private RadSplitButton diagnosticSplitButton;
        private Telerik.WinControls.UI.RadMenuItem diagEnableMenuItem;
        private Telerik.WinControls.UI.RadMenuItem diagDisableMenuItem;
        private RadioButton rbAutoCoverDocx;
        private Button btnPdfGeneratorReset;
        private LinkLabel linkLabelMultiThreadingUploads;
        private Label lblMultiThreadingInfo;
        private RadButton rbtnLogFolder;
        private Button btnOpenLogFolder;
        private AdvancedCheckBox chkSPUploadSyncOverwrite;
        private Button btnSPUploadSyncSettings;
        private AdvancedCheckBox chkSPUploadSyncRecursive;
        private Button btnExportConfig;
        private Button btnImportConfig;
        /// <summary>
        /// Reference of type UploadFile from the UploadFileSvc namespace; it is null until
        /// something assigns it.
        /// </summary>
        private UploadFile _uploadService;
        /// <summary>
        /// Like the other bool fields here, this starts as false because the CLR zero-initialises
        /// fields.
        /// </summary>
        private bool _allowVisible;
        private bool _allowClose;
        /// <summary>
        /// Starts at 0.
        /// </summary>
        private int uploadSyncCount;
        private bool stopSPUploadSync;
        private bool mainFormIsActivated;

        #endregion Attributes

        #region Code
        /// <summary>
        /// Standard Form disposal pattern: disposing is true when called through Dispose() and
        /// false when called from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed objects may only be touched on the disposing path, and components stays null
            // when the designer never created the container, so both checks are needed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Runs last so the base Form can release its window handle and child controls after
            // the container's components are gone.
            base.Dispose(disposing);
        }
        #endregion Code
    }
}
