using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.SiteDataSvc;
using DocumentsCorePackServerConfig.WebsSvc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using ALVORIA.CrmDataProvider;

/// <summary>
/// Summary description for SharePointFolderBrowserDialog.
/// </summary>
public class SharePointFolderBrowser : Form
{
    /// <summary>
    /// List Site
    /// </summary>
    private string mstrSharePointListSite = string.Empty;

    /// <summary>
    /// SharePoint List ID
    /// </summary>
    private string mstrSharePointListId = string.Empty;

    /// <summary>
    /// SharePoint Site Name
    /// </summary>
    private string mstrSharePointSiteName = string.Empty;

    /// <summary>
    /// SharePoint Selected List Name
    /// </summary>
    private string mstrSharePointSelectedListName = string.Empty;

    /// <summary>
    /// SharePoint Folder Name
    /// </summary>
    private string mstrSharePointFolderName = string.Empty;

    /// <summary>
    /// Install path
    /// </summary>
    private string installPath = string.Empty;

    /// <summary>
    /// Certificate path
    /// </summary>
    private string certificatePath = string.Empty;

    /// <summary>
    /// Server name
    /// </summary>
    private string server = string.Empty;

    /// <summary>
    /// HTTPS or HTTP
    /// </summary>
    private bool blnUseHTTPS;

    /// <summary>
    /// Certificate
    /// </summary>
    private X509Certificate ceCertificate;

    /// <summary>
    /// Webs web service
    /// </summary>
    private Webs webssrvWebs = new Webs();

    /// <summary>
    /// SiteData web service
    /// </summary>
    private SiteData sitedataWebs = new SiteData();

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// SharePoint Tree View
    /// </summary>
    private System.Windows.Forms.TreeView treeView1;

    /// <summary>
    /// Ok Button
    /// </summary>
    private System.Windows.Forms.Button btOk;

    /// <summary>
    /// Cancel Button
    /// </summary>
    private System.Windows.Forms.Button btCancel;

    /// <summary>
    /// User Button
    /// </summary>
    private System.Windows.Forms.Button btUser;

    /// <summary>
    /// Gets the name of the selected SharePoint folder.
    /// </summary>
    /// <value>The name of the selected folder.</value>
    public string SelectedFolderName
    {
        get
        {
            return mstrSharePointFolderName;
        }
    }

    /// <summary>
    /// Gets the name of the Selected SharePoint List.
    /// </summary>
    /// <value>The name of the Selected List.</value>
    public string SelectedListName
    {
        get
        {
            return mstrSharePointSelectedListName;
        }
    }

    /// <summary>
    /// Gets the selected SharePoint List ID.
    /// </summary>
    /// <value>The selected List ID.</value>
    public string SelectedListId
    {
        get
        {
            return mstrSharePointListId;
        }
    }

    /// <summary>
    /// Gets the Selected SharePoint Site.
    /// </summary>
    /// <value>The Selected Site.</value>
    public string SelectedSite
    {
        get
        {
            return mstrSharePointSiteName;
        }
    }

    /// <summary>
    /// Gets the Selected SharePoint List Site.
    /// </summary>
    /// <value>The selected List Site.</value>
    public string SelectedListSite
    {
        get
        {
            return mstrSharePointListSite;
        }
    }

    /// <summary>
    /// Gets or sets the server.
    /// </summary>
    /// <value>The server.</value>
    public string Server
    {
        get
        {
            return server;
        }
        set
        {
            server = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [use HTTPS].
    /// </summary>
    /// <value><c>true</c> if [use HTTPS]; otherwise, <c>false</c>.</value>
    public bool UseHttps
    {
        get
        {
            return blnUseHTTPS;
        }
        set
        {
            blnUseHTTPS = value;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:SharePointFolderBrowser"/> class.
    /// </summary>
    public SharePointFolderBrowser()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:SharePointFolderBrowser"/> class.
    /// </summary>
    /// <param name="server">Name of the server.</param>
    /// <param name="installpath">Name of the install path.</param>
    public SharePointFolderBrowser(string server, string installpath)
    {
        InitializeComponent();
        this.Server = server;
        this.installPath = installpath;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:SharePointFolderBrowser"/> class.
    /// </summary>
    /// <param name="server">Name of the server.</param>
    /// <param name="https">if set to <c>true</c> [https].</param>
    /// <param name="certPath">The cert path.</param>
    /// <param name="installpath">Name of the installpath.</param>
    public SharePointFolderBrowser(string server, bool https, string certPath, string installpath)
    {
        // load certificate
        this.InitializeComponent();
        this.Server = server;
        this.UseHttps = https;
        this.installPath = installpath;
        this.certificatePath = certPath;

        X509Certificate cert = null;

        if (this.UseHttps)
        {
            if (File.Exists(this.certificatePath))
            {
                cert = X509Certificate.CreateFromCertFile(this.certificatePath);
            }
            else
            {
                MessageBox.Show(
                    this,
                    "Certificate \"" + this.certificatePath + "\" not found! HTTPS disabled.",
                    "ERROR",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
                this.UseHttps = false;
            }
        }

        this.ceCertificate = cert;
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(System.Boolean disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }

        base.Dispose(disposing);
    }

    #region buildtree, getfolders

    /// <summary>
    /// Builds the tree.
    /// </summary>
    private void BuildTree()
    {
        if (DebugFlags.IsSharePointDebugModeOn())
        {
            ManagedConnection.Instance.DebugMsg("buildtree");
        }

        // Every rebuild starts from an empty tree, so calling this again after new credentials are
        // entered never leaves stale or duplicated sites behind.
        this.treeView1.Nodes.Clear();

        SharePointTreeNode siteNode = new SharePointTreeNode();
        XmlNode subWebs = null;

        // The call goes to the URL set by the last InitializeWebService call. On first load that
        // is the server root, so the result lists every web below it.
        try
        {
            subWebs = this.webssrvWebs.GetAllSubWebCollection();
        }
        catch (Exception exc)
        {
            // When the server answers with an HTML error page, the exception message holds that
            // page. If "<title>" is missing, IndexOf returns -1 and titleStart becomes 6, so only
            // a found "</title>" makes the Substring usable. Anything else is rethrown with its
            // stack intact and is handled by the Load handler.
            int titleStart = exc.Message.IndexOf("<title>") + 7;
            int titleEnd = exc.Message.IndexOf("</title>");

            if (titleEnd == -1)
            {
                throw;
            }

            string errorTitle = exc.Message.Substring(titleStart, titleEnd - titleStart);
            int bodyStart = exc.Message.IndexOf("<body>") + 6;
            int bodyEnd = exc.Message.IndexOf("</body>");
            string errorBody = exc.Message.Substring(bodyStart, bodyEnd - bodyStart);

            if (DebugFlags.IsSharePointDebugModeOn())
            {
                ManagedConnection.Instance.DebugMsg("error building sharepoint tree: " + errorTitle + "    " + errorBody);
            }

            MessageBox.Show(this, errorBody, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            return;
        }

        // Each web becomes a root node. Its Tag holds the full site URL as a string. OK stays
        // disabled on root nodes, and GetSiteUrl later reads the site URL from this Tag.
        foreach (XmlNode web in subWebs)
        {
            string siteTitle = web.Attributes["Title"].Value;
            string siteUrl = web.Attributes["Url"].Value;
            string siteName = this.GetSiteNameFromUrl(siteUrl);

            // Only the root web (empty name) and direct subsites ("team") are shown. Deeper webs
            // such as "team/sub" are skipped because their site name contains a slash after the
            // first character.
            if (siteName.IndexOf("/") > 0)
            {
                continue;
            }

            if (DebugFlags.IsSharePointDebugModeOn())
            {
                ManagedConnection.Instance.DebugMsg("add site: " + siteTitle + "; url: " + siteUrl + "; name: " + siteName);
            }

            SharePointTreeNode newSiteNode = new SharePointTreeNode();
            newSiteNode.Text = siteTitle;
            newSiteNode.Tag = siteUrl;
            newSiteNode.SiteName = siteName;
            this.treeView1.Nodes.Add(newSiteNode);
            siteNode = newSiteNode;

            // The shared SiteData client is pointed at this site before its lists are read.
            // Without this, every site would show the lists of whichever site was set up last.
            this.InitializeWebService(siteName);

            _sList[] lists;
            this.sitedataWebs.GetListCollection(out lists);

            // Only document libraries are added. Lists with no default view URL are skipped too,
            // because the library's folder name is taken from that URL.
            foreach (_sList list in lists)
            {
                if (list.BaseType != "DocumentLibrary")
                {
                    continue;
                }

                if (DebugFlags.IsSharePointDebugModeOn())
                {
                    ManagedConnection.Instance.DebugMsg("item basetype: " + list.BaseType);
                }

                SharePointTreeNode listNode = new SharePointTreeNode();

                if (DebugFlags.IsSharePointDebugModeOn())
                {
                    ManagedConnection.Instance.DebugMsg("treenode not null");
                }

                string tempUrl = list.DefaultViewUrl;

                if (DebugFlags.IsSharePointDebugModeOn())
                {
                    ManagedConnection.Instance.DebugMsg("defaultViewUrl = " + tempUrl);
                }

                if (string.IsNullOrEmpty(tempUrl))
                {
                    continue;
                }

                // DefaultViewUrl is server-relative and starts with "/", so urlParts[0] is always
                // empty.
                string[] urlParts = tempUrl.Split('/');
                // This checks whether the server setting already contains a path, for example
                // "host/sites/x".
                string checkUrl = urlParts[1] + "/" + urlParts[2];

                if (DebugFlags.IsSharePointDebugModeOn())
                {
                    ManagedConnection.Instance.DebugMsg("checkUrl = " + checkUrl);
                }

                // Example: server "host", root site, URL "/Docs/Forms/AllItems.aspx". checkUrl is
                // "Docs/Forms", which does not match, so the folder is urlParts[1] = "Docs". For
                // subsite "sub", the URL is "/sub/Docs/..." and urlParts[2] = "Docs" is used.
                if (!this.server.ToLower().EndsWith(checkUrl.ToLower()))
                {
                    if (DebugFlags.IsSharePointDebugModeOn())
                    {
                        ManagedConnection.Instance.DebugMsg("server ends with: " + checkUrl);
                        ManagedConnection.Instance.DebugMsg("sitename: " + siteName);
                    }

                    tempUrl = siteName == string.Empty ? urlParts[1] : urlParts[2];
                }
                else
                {
                    if (DebugFlags.IsSharePointDebugModeOn())
                    {
                        ManagedConnection.Instance.DebugMsg("server not ends with: " + checkUrl);
                        ManagedConnection.Instance.DebugMsg("sitename: " + siteName);
                    }

                    // Example: server "host/sites/x", URL "/sites/x/Docs/Forms/AllItems.aspx".
                    // checkUrl is "sites/x", which matches, so the two path segments are skipped
                    // and urlParts[3] = "Docs" is used, or urlParts[4] when the list lives in a
                    // subsite.
                    tempUrl = siteName == string.Empty ? urlParts[3] : urlParts[4];
                }

                if (DebugFlags.IsSharePointDebugModeOn())
                {
                    ManagedConnection.Instance.DebugMsg("new tempUrl = " + tempUrl);
                    ManagedConnection.Instance.DebugMsg("add list: " + list.Title + "; internalname: " + list.InternalName + "; siteUrl: " + tempUrl);
                }

                listNode.Text = list.Title;
                // List nodes are the only nodes whose Tag is an object[]: { list GUID, library
                // folder name }. btOk_Click and the GetList* helpers tell lists from folders by
                // whether element 0 parses as a Guid.
                listNode.Tag = new object[] { list.InternalName, tempUrl };
                listNode.CouldReadSubfolders = true;
                listNode.FoldersAlreadyRead = false;
                listNode.SiteName = siteName;

                // The placeholder child makes the tree show an expand arrow before any folders are
                // loaded. treeView1_BeforeExpand removes it and loads the real folders.
                SharePointTreeNode tempNode = new SharePointTreeNode();
                tempNode.Text = "[DUMMY]";
                listNode.Nodes.Add(tempNode);
                siteNode.Nodes.Add(listNode);
            }
        }
    }

    /// <summary>
    /// Gets the folder urls below the given url.
    /// </summary>
    /// <param name="folderUrl">The folder URL.</param>
    /// <returns>The folder urls, never null.</returns>
    private _sFPUrl[] GetFolderUrls(string folderUrl)
    {
        // The out parameter may come back null. Callers get an empty array instead, so they can
        // loop over the result without a null check.
        _sFPUrl[] fpUrls = new _sFPUrl[0];
        this.sitedataWebs.EnumerateFolder(folderUrl, out fpUrls);

        if (fpUrls == null)
        {
            return new _sFPUrl[0];
        }

        return fpUrls;
    }

    #region CheckVersion

    /// <summary>
    /// Initializes the web service.
    /// </summary>
    /// <param name="sitename">The Sitename.</param>
    private void InitializeWebService(string sitename)
    {
        // The scheme follows UseHttps, which the constructor turns off when the certificate file
        // is missing. Requests then go over plain HTTP instead of failing with a null certificate.
        string URL = this.UseHttps ? "https://" : "http://";
        string siteUrl = sitename == string.Empty ? URL + this.server : URL + this.server + "/" + sitename;

        this.sitedataWebs.Url = siteUrl + "/_vti_bin/SiteData.asmx";

        // With proxy use on, the requests go through the system's configured proxy.
        if (ManagedConnection.Instance.InitParameters.UseWebProxy)
        {
            this.sitedataWebs.Proxy = WebRequest.DefaultWebProxy;
        }

        this.webssrvWebs.Url = siteUrl + "/_vti_bin/Webs.asmx";

        if (ManagedConnection.Instance.InitParameters.UseWebProxy)
        {
            this.webssrvWebs.Proxy = WebRequest.DefaultWebProxy;
        }

        if (this.UseHttps)
        {
            this.sitedataWebs.ClientCertificates.Add(ceCertificate);
            this.webssrvWebs.ClientCertificates.Add(ceCertificate);
        }
    }
    #endregion

    #endregion

    #region GetSiteNameFromUrl
    /// <summary>
    /// Gets the name of the site from URL.
    /// </summary>
    /// <param name="url"> The URL.</param>
    /// <returns> The Site Name.</returns>
    private string GetSiteNameFromUrl(string url)
    {
        if (DebugFlags.IsSharePointDebugModeOn())
        {
            ManagedConnection.Instance.DebugMsg("get site name from url: " + url);
        }

        // The comparison ignores case. A site URL equal to the server, with either scheme, is the
        // root web, whose site name is empty.
        if (url.Replace("http://", string.Empty).ToLower() == this.Server.ToLower())
        {
            // no sitename
            if (DebugFlags.IsSharePointDebugModeOn())
            {
                ManagedConnection.Instance.DebugMsg("no sitename");
            }

            return string.Empty;
        }
        else if (url.Replace("https://", string.Empty).ToLower() == this.Server.ToLower())
        {
            // no sitename
            if (DebugFlags.IsSharePointDebugModeOn())
            {
                ManagedConnection.Instance.DebugMsg("no sitename");
            }

            return string.Empty;
        }
        else
        {
            int pos = url.ToLower().IndexOf(this.Server.ToLower());

            if (pos > -1)
            {
                string sitename = url.Substring(pos + this.Server.Length + 1);

                if (DebugFlags.IsSharePointDebugModeOn())
                {
                    ManagedConnection.Instance.DebugMsg("sitename found: " + sitename);
                }

                return sitename;
            }
            else
            {
                if (DebugFlags.IsSharePointDebugModeOn())
                {
                    ManagedConnection.Instance.DebugMsg("no sitename");
                }

                return string.Empty;
            }
        }
    }
    #endregion

    #region GetFolders
    /// <summary>
    /// Gets the folders.
    /// </summary>
    /// <param name="folderUrl"> The folder URL.</param>
    /// <param name="node"> The TreeNode.</param>
    private void GetFolders(string folderUrl, TreeNode node)
    {
        // The shared clients are pointed back at the node's own site before enumerating. The last
        // site set up by BuildTree may be a different one.
        this.InitializeWebService(
                (node as SharePointTreeNode).SiteName);

        if (DebugFlags.IsSharePointDebugModeOn())
        {
            ManagedConnection.Instance.DebugMsg("getfolders for: " + folderUrl);
        }

        foreach (_sFPUrl sFPUrl in this.GetFolderUrls(folderUrl))
        {
            if (sFPUrl.IsFolder)
            {
                string[] urlParts = sFPUrl.Url.Split('/');
                string folderName = urlParts[urlParts.Length - 1];

                // "Forms" is left out because it holds the library's view pages, not user
                // documents.
                if (folderName != "Forms")
                {
                    SharePointTreeNode cdNode = new SharePointTreeNode();

                    if (DebugFlags.IsSharePointDebugModeOn())
                    {
                        ManagedConnection.Instance.DebugMsg("add new folder: " + folderName + "; url: " + sFPUrl.Url);
                    }

                    cdNode.Text = folderName;
                    // Folder nodes carry only the folder URL string, relative to their site, for
                    // example "Docs/Reports". This never parses as a Guid, which is how OK
                    // handling recognises them.
                    cdNode.Tag = sFPUrl.Url;
                    cdNode.FoldersAlreadyRead = false;
                    cdNode.CouldReadSubfolders = true;
                    cdNode.SiteName = (node as SharePointTreeNode).SiteName;

                    SharePointTreeNode tempNode = new SharePointTreeNode();
                    tempNode.Text = "[DUMMY]";
                    cdNode.Nodes.Add(tempNode);
                    node.Nodes.Add(cdNode);
                }
            }
        }
    }
    #endregion

    #region InitializeComponent
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.treeView1 = new System.Windows.Forms.TreeView();
        this.btOk = new System.Windows.Forms.Button();
        this.btCancel = new System.Windows.Forms.Button();
        this.btUser = new System.Windows.Forms.Button();
        this.SuspendLayout();

        // treeView1
        this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right));
        this.treeView1.Location = new System.Drawing.Point(8, 8);
        this.treeView1.Name = "treeView1";
        this.treeView1.Size = new System.Drawing.Size(312, 264);
        this.treeView1.TabIndex = 0;
        this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
        this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);

        // btOk
        this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.btOk.Enabled = false;
        this.btOk.Location = new System.Drawing.Point(240, 280);
        this.btOk.Name = "btOk";
        this.btOk.Size = new System.Drawing.Size(75, 23);
        this.btOk.TabIndex = 1;
        this.btOk.Text = "OK";
        this.btOk.Click += new System.EventHandler(this.btOk_Click);

        // btCancel
        this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btCancel.Location = new System.Drawing.Point(152, 280);
        this.btCancel.Name = "btCancel";
        this.btCancel.Size = new System.Drawing.Size(75, 23);
        this.btCancel.TabIndex = 2;
        this.btCancel.Text = "Cancel";

        // btUser
        this.btUser.Location = new System.Drawing.Point(8, 280);
        this.btUser.Name = "btUser";
        this.btUser.Size = new System.Drawing.Size(80, 23);
        this.btUser.TabIndex = 3;
        this.btUser.Text = "Specify User";
        this.btUser.Click += new System.EventHandler(this.btUser_Click);

        // SharePointFolderBrowserDialog
        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
        this.ClientSize = new System.Drawing.Size(330, 311);
        this.ControlBox = false;
        this.Controls.Add(this.btUser);
        this.Controls.Add(this.btCancel);
        this.Controls.Add(this.btOk);
        this.Controls.Add(this.treeView1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Name = "SharePointFolderBrowserDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "SharePointFolderBrowserDialog";
        this.TopMost = false;
        this.Load += new System.EventHandler(this.SharePointFolderBrowserDialog_Load);
        this.ResumeLayout(false);
    }
    #endregion

    #region SharePointFolderBrowserDialog_Load
    /// <summary>
    /// Handles the Load event of the SharePointFolderBrowserDialog control.
    /// </summary>
    /// <param name="sender"> The source of the event.</param>
    /// <param name="e"> The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void SharePointFolderBrowserDialog_Load(object sender, EventArgs e)
    {
        try
        {
            // Credentials must be on both clients before the first request. The saved settings are
            // used until the user enters others through "Specify User".
            this.sitedataWebs.Credentials = SettingsController.Instance.SharePointCredentials;
            this.webssrvWebs.Credentials = SettingsController.Instance.SharePointCredentials;
            this.InitializeWebService(string.Empty);

            if (this.Server == string.Empty)
            {
                MessageBox.Show(
                    this,
                    "No SharePoint Server selected",
                    "ERROR",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
                // With no server there is nothing to browse, so the dialog closes as cancelled and
                // BuildTree is never reached.
                DialogResult = DialogResult.Cancel;
                Close();
            }
            else
            {
                BuildTree();
            }
        }
        catch (Exception exc)
        {
            if (DebugFlags.IsSharePointDebugModeOn())
            {
                ManagedConnection.Instance.DebugMsg("error loading sharepointfolderbrowserdialog: " + exc.Message + Environment.NewLine + exc.StackTrace);
            }

            if (exc.InnerException != null)
            {
                if (DebugFlags.IsSharePointDebugModeOn())
                {
                    ManagedConnection.Instance.DebugMsg("innerexc: " + exc.Message + Environment.NewLine + exc.StackTrace);
                }
            }

            // Every load failure, including errors rethrown from BuildTree, ends here. The dialog
            // stays open so the user can try other credentials.
            MessageBox.Show(this, exc.Message + "\n\nPlease make sure you're Site Administrator on SharePoint", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
    }
    #endregion

    #region btUser_Click

    /// <summary>
    /// Handles the Click event of the btUser control.
    /// </summary>
    /// <param name="sender">The <see cref="T:System.Object" /> instance containing the event data.</param>
    /// <param name="e">The <see cref="T:System.EventArgs" /> instance containing the event data.</param>
    private void btUser_Click(object sender, EventArgs e)
    {
        try
        {
            CredentialForm ssp = new CredentialForm();

            // login
            if (ssp.ShowDialog() == DialogResult.Cancel)
            {
                // close dialog if login is not OK...
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            else
            {
                // The new credentials replace the current ones on both clients. The tree is then
                // rebuilt from scratch with them.
                this.sitedataWebs.Credentials = new NetworkCredential(
                    ssp.User, ssp.Password, ssp.Domain);
                this.webssrvWebs.Credentials = new NetworkCredential(
                    ssp.User, ssp.Password, ssp.Domain);
                this.BuildTree();
            }

            ssp.Dispose();
        }
        catch (Exception exc)
        {
            MessageBox.Show(this, exc.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
    }

    #endregion

    #region treeView1_AfterSelect

    /// <summary>
    /// Handles the AfterSelect event of the treeView1 control.
    /// </summary>
    /// <param name="sender">The <see cref="T:System.Object" /> instance containing the event data.</param>
    /// <param name="e">The <see cref="T:System.Windows.Forms.TreeViewEventArgs" /> instance containing the event data.</param>
    private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
    {
        // Root nodes are sites and cannot be picked. OK is enabled only for libraries and folders
        // below them.
        if (e.Node.Parent != null)
        {
            this.btOk.Enabled = true;
        }
        else
        {
            this.btOk.Enabled = false;
        }
    }

    #endregion

    #region btOk_Click
    /// <summary>
    /// Handles the Click event of the btOk control.
    /// </summary>
    /// <param name="sender"> The source of the event.</param>
    /// <param name="e"> The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void btOk_Click(object sender, EventArgs e)
    {
        if (DebugFlags.IsSharePointDebugModeOn())
        {
            ManagedConnection.Instance.DebugMsg("button ok clicked");
        }

        // based on the tags of the nodes, we can distinct between listnodes and foldernodes.
        // list nodes carry the list guid and the list url, folder nodes carry the folder url.
        string selectedNodeValue = string.Empty;
        string selectedNodeValue2 = string.Empty;

        // Only list nodes have an object[] Tag, so selectedNodeValue2 stays empty for folder
        // nodes.
        if (treeView1.SelectedNode.Tag is object[])
        {
            selectedNodeValue = ((object[])treeView1.SelectedNode.Tag)[0].ToString();
            selectedNodeValue2 = ((object[])treeView1.SelectedNode.Tag)[1].ToString();
        }
        else
        {
            selectedNodeValue = treeView1.SelectedNode.Tag.ToString();
        }

        if (DebugFlags.IsSharePointDebugModeOn())
        {
            ManagedConnection.Instance.DebugMsg("selectednodevalue: " + selectedNodeValue);
        }

        Guid validatedguid = Guid.Empty;

        try
        {
            // A value that parses as a Guid means a library was picked. A FormatException means a
            // folder was picked and sends control to the catch block.
            validatedguid = new Guid(selectedNodeValue);

            // SelectedNode.Tag is a list
            this.mstrSharePointListId = validatedguid.ToString();
            // A library's parent is always a site node, whose Tag holds the site URL.
            this.mstrSharePointSiteName = this.GetSiteNameFromUrl(treeView1.SelectedNode.Parent.Tag.ToString());
            this.mstrSharePointSelectedListName = selectedNodeValue2;
            // An empty folder path means the library root itself is the target.
            this.mstrSharePointFolderName = string.Empty;
            this.mstrSharePointListSite = treeView1.SelectedNode.Text;

            if (DebugFlags.IsSharePointDebugModeOn())
            {
                ManagedConnection.Instance.DebugMsg("selectedlistid: " + this.mstrSharePointListId);
                ManagedConnection.Instance.DebugMsg("selectedsite: " + this.mstrSharePointSiteName);
                ManagedConnection.Instance.DebugMsg("selectedlistname: " + this.mstrSharePointSelectedListName);
                ManagedConnection.Instance.DebugMsg("selectedfoldername: " + this.mstrSharePointFolderName);
                ManagedConnection.Instance.DebugMsg("selectedlistsite: " + this.mstrSharePointListSite);
            }

            // The button's DialogResult is OK, so closing here returns OK to the caller.
            this.Close();
        }
        catch (FormatException)
        {
            // SelectedNode.Tag is a folder
            string tmpTag = string.Empty;

            if (treeView1.SelectedNode.Tag is object[])
            {
                tmpTag = ((object[])treeView1.SelectedNode.Tag)[0].ToString();
            }
            else
            {
                tmpTag = treeView1.SelectedNode.Tag.ToString();
            }

            // List Guid
            this.mstrSharePointListId = this.GetListGuid(this.treeView1.SelectedNode);

            // site (url)
            this.mstrSharePointSiteName = this.GetSiteNameFromUrl(this.GetSiteUrl(treeView1.SelectedNode));

            // selected foldername - list
            this.mstrSharePointSelectedListName = this.GetListName(treeView1.SelectedNode);

            // selected foldername - folder
            string foldername = tmpTag;
            // This removes the library folder name from the folder URL. Example: list name "Docs",
            // folder tag "Docs/Reports/Q1", result "Reports/Q1".
            this.mstrSharePointFolderName = foldername.StartsWith(this.mstrSharePointSelectedListName + "/", StringComparison.Ordinal) ? foldername.Substring(this.mstrSharePointSelectedListName.Length + 1) : foldername;

            // list / lib
            this.mstrSharePointListSite = this.GetListSite(treeView1.SelectedNode);

            if (DebugFlags.IsSharePointDebugModeOn())
            {
                ManagedConnection.Instance.DebugMsg("selectedlistid: " + this.mstrSharePointListId);
                ManagedConnection.Instance.DebugMsg("selectedsite: " + this.mstrSharePointSiteName);
                ManagedConnection.Instance.DebugMsg("selectedlistname: " + this.mstrSharePointSelectedListName);
                ManagedConnection.Instance.DebugMsg("selectedfoldername: " + this.mstrSharePointFolderName);
            }

            this.Close();
        }
    }
    #endregion       

    #region GetListGuid
    /// <summary>
    /// Gets the List GUID
    /// </summary>
    /// <param name="node"> The TreeNode.</param>
    /// <returns> The ListGuid.</returns>
    private string GetListGuid(TreeNode node)
    {
        // GetListGuid, GetListName, GetListSite and GetSiteUrl all walk up from a folder to the
        // nearest list node. Folders are only ever created under a library or another folder, so
        // the walk stops at a list before it reaches a site node.
        string selectedNodeValue = string.Empty;

        if (node.Tag is object[])
        {
            selectedNodeValue = ((object[])node.Tag)[0].ToString();
        }
        else
        {
            selectedNodeValue = node.Tag.ToString();
        }

        Guid validatedguid = Guid.Empty;

        try
        {
            validatedguid = new Guid(selectedNodeValue);
            return selectedNodeValue;
        }
        catch (FormatException)
        {
            // go in recursion and look one level higher
            return this.GetListGuid(node.Parent);
        }
    }
    #endregion

    #region GetListName
    /// <summary>
    /// Gets the name of the list.
    /// </summary>
    /// <param name="node"> The TreeNode.</param>
    /// <returns> The ListName.</returns>
    private string GetListName(TreeNode node)
    {
        string thisNodeTag = string.Empty;
        string selectedNodeValue2 = string.Empty;

        if (node.Tag is object[])
        {
            thisNodeTag = ((object[])node.Tag)[0].ToString();
            selectedNodeValue2 = ((object[])node.Tag)[1].ToString();
        }
        else
        {
            thisNodeTag = node.Tag.ToString();
        }

        Guid validatedguid = Guid.Empty;

        try
        {
            validatedguid = new Guid(thisNodeTag);
            return selectedNodeValue2;
        }
        catch (FormatException)
        {
            // go in recursion and look one level higher
            return this.GetListName(node.Parent);
        }
    }
    #endregion

    #region GetListSite
    /// <summary>
    /// Gets the name of the list site.
    /// </summary>
    /// <param name="node"> The TreeNode.</param>
    /// <returns> The ListSite Name.</returns>
    private string GetListSite(TreeNode node)
    {
        string thisNodeTag = string.Empty;

        if (node.Tag is object[])
        {
            thisNodeTag = ((object[])node.Tag)[0].ToString();
        }
        else
        {
            thisNodeTag = node.Tag.ToString();
        }

        Guid validatedguid = Guid.Empty;

        try
        {
            validatedguid = new Guid(thisNodeTag);
            return node.Text;
        }
        catch (FormatException)
        {
            // go in recursion and look one level higher
            return this.GetListSite(node.Parent);
        }
    }
    #endregion

    #region GetSiteUrl
    /// <summary>
    /// Gets the site URL.
    /// </summary>
    /// <param name="node"> The node.</param>
    /// <returns> The site URL.</returns>
    private string GetSiteUrl(TreeNode node)
    {
        string thisNodeTag = string.Empty;

        if (node.Tag is object[])
        {
            thisNodeTag = ((object[])node.Tag)[0].ToString();
        }
        else
        {
            thisNodeTag = node.Tag.ToString();
        }

        Guid validatedguid = Guid.Empty;

        try
        {
            validatedguid = new Guid(thisNodeTag);
            // The list's parent is the site node, whose Tag is the site URL string.
            return node.Parent.Tag.ToString();
        }
        catch (FormatException)
        {
            // go in recursion and look one level higher
            return this.GetSiteUrl(node.Parent);
        }
    }
    #endregion

    #region (TreeViewCancelEventArgs - treeView1_BeforeExpand
    /// <summary>
    /// Handles the BeforeExpand event of the treeView1 control.
    /// </summary>
    /// <param name="sender">The <see cref="T:System.Object" /> instance containing the event data.</param>
    /// <param name="e">The <see cref="T:System.Windows.Forms.TreeViewCancelEventArgs" /> instance containing the event data.</param>
    private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
    {
        // read dynamic subnodes
        try
        {
            if (e.Node is SharePointTreeNode && (e.Node as SharePointTreeNode).CouldReadSubfolders && !(e.Node as SharePointTreeNode).FoldersAlreadyRead)
            {
                if (e.Node.Tag is object[])
                {
                    // For a list node, element 1 is the library folder name, which is used as the root
                    // URL for folder enumeration.
                    if ((e.Node.Tag as object[]).Length > 1)
                    {
                        this.GetFolders((e.Node.Tag as object[])[1].ToString(), e.Node);
                        (e.Node as SharePointTreeNode).FoldersAlreadyRead = true;
                    }
                }
                else if (e.Node.Tag is string)
                {
                    // A folder node's Tag is its own URL, so its subfolders are enumerated from there.
                    this.GetFolders(e.Node.Tag.ToString(), e.Node);
                    (e.Node as SharePointTreeNode).FoldersAlreadyRead = true;
                }
            }
        }
        catch (Exception exc)
        {
            // The node stays closed with its placeholder, so expanding it again tries again.
            MessageBox.Show(this, exc.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            e.Cancel = true;
            return;
        }

        // remove dummy entrys
        List<SharePointTreeNode> dummys = new List<SharePointTreeNode>();

        // This runs on every expand. After the first load it usually finds nothing. The
        // placeholder is removed after the real folders are added, so a library with no subfolders
        // simply loses its expand arrow.
        foreach (SharePointTreeNode node in e.Node.Nodes)
        {
            if (node.Text == "[DUMMY]")
            {
                dummys.Add(node);
            }
        }

        foreach (SharePointTreeNode node in dummys)
        {
            node.Remove();
        }
    }
    #endregion
}
