/*
 * Runs a license window that settles on one product, opens a connection for it, checks that
 * product's license through the connection and shows the result, and lets the user install a new
 * key from a file. The constructor builds the license info control and shows a loader panel. A
 * one-shot timer then runs LoadForm, which works out the product from the first command-line
 * argument or from a connection passed in, stores the connection on DebugSessionHost, and
 * retrieves that product's settings entity. Picking a product button, whether by a click or
 * through presetProductButton, goes through ButtonSelectProduct_Click, which sets selectedProduct,
 * points the shared connection at that product and calls RefreshCurrentSystemLicense. Installing a
 * key and editing devices end with the same refresh, and the helpers that may be called off the UI
 * thread marshal onto it with Invoke or BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;
using ALVORIA.CrmDataProvider.UserControls;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.Layouts;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.BrimeZa;

namespace ALVORIA.LicenseManager.Forms
{
    public partial class FrmLicenseManager : Form
    {
        #region delegates

        /// <summary>
        /// Lets AddButtons call itself again on the UI thread with the same list when it is called
        /// from another thread.
        /// </summary>
        delegate void AddRDPControlDelegate(List<RadButtonElement> btn);
        /// <summary>
        /// Matches the signature of SelectProduct so that method can post itself to the UI thread
        /// with BeginInvoke.
        /// </summary>
        private delegate void ObjectEvent(object param);
        /// <summary>
        /// Matches the signature of HideLoaderPanel so that method can run itself on the UI thread
        /// through Invoke.
        /// </summary>
        private delegate void VoidEvent();

        #endregion
        #region privates
        public int offsetMarker = 200;

        private ucLicenseInfo ucLicenseInfo1;

        /// <summary>
        /// Settings entity of the product currently shown; it stays null until LoadForm or a button
        /// click sets it. btnOpenLicFile_Click does nothing while it is null, and InstallLicense
        /// and RefreshCurrentSystemLicense read it directly.
        /// </summary>
        private SettingsEntity selectedProduct;
        /// <summary>
        /// Path picked in the open dialog; it is reset to empty when the preview is closed without
        /// confirming the install.
        /// </summary>
        string licenseFile = string.Empty;
        string idPhrase = string.Empty;
        /// <summary>
        /// The button currently marked as selected. SelectItem clears its marking when another
        /// button is chosen, and the scroll and resize handlers place the highlight against it.
        /// </summary>
        private RadButtonElement lastButtonClicked;
        /// <summary>
        /// When this is non-null at the end of LoadForm, that button is selected automatically, as
        /// if it had been clicked.
        /// </summary>
        private RadButtonElement presetProductButton;
        /// <summary>
        /// Latest result returned by CheckLicense; the devices dialog is opened with it.
        /// </summary>
        LicenseResult lastLicenseResult;
        /// <summary>
        /// Only the first element is read, as a product code, in InitializeProducts.
        /// </summary>
        string[] cmdArgs;

        #endregion

        #region properties

        /// <summary>
        /// Stack panel that AddButtons fills with product buttons. Its PositionOffset height is
        /// added to button tops when pbSel and pbHigh are placed, so the markers line up with the
        /// scrolled list.
        /// </summary>
        private Telerik.WinControls.Layouts.StackLayoutPanel productLayoutPanel
        { get; set; }

        Telerik.WinControls.UI.RadScrollViewer scrollViewer
        { get; set; }

        #endregion

        /// <summary>
        /// Set only by the connection constructor; when present, InitializeProducts takes the
        /// product from it and shows no connection dialog.
        /// </summary>
        private ManagedConnection implicitConnection;

        /// <summary>
        /// Scrolling moves the buttons' display rectangles, so the selection highlight is placed
        /// again for the current button.
        /// </summary>
        private void scrollViewer_Scroll(object sender, ScrollPanelEventArgs args)
        {
            SelectItemFixOffset(this.lastButtonClicked);
        }

        private FrmLicenseManager()
        {
            // Has the Windows Forms synchronization context installed when controls are created on
            // this thread.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = true;
            DebugSessionHost.Instance.DefaultDebugger.Information("FrmLicenseManager start");
            InitializeComponent();
            this.FormatRadPane();
            this.InitializeLicenseInfo();
            // Reading Handle forces the form's window handle to be created now, so InvokeRequired
            // and Invoke on this form work before it is shown.
            IntPtr iHandle = this.Handle;

            this.pnlLoader.BringToFront();
            // Forces the panel bar's handle for the same reason, since AddButtons and
            // SelectProduct test InvokeRequired on it.
            IntPtr iHandleGrp = this.rpbInstalledProducts.Handle;

            // The heavy load is put off by one second so the loader panel can paint first; the
            // Tick handler stops the timer, so the load runs once.
            this.timer1.Interval = 1000;
            this.timer1.Start();
            this.timer1.Tick += new EventHandler(timer1_Tick);
        }

        public FrmLicenseManager(string[] cmdArgsInt)
            : this()
        {
            this.cmdArgs = cmdArgsInt;
        }

        /// <summary>
        /// Passes an empty argument array, so InitializeProducts finds no product code and relies
        /// on the connection's product instead.
        /// </summary>
        public FrmLicenseManager(ManagedConnection inConnection)
            : this(new string[0])
        {
            this.pnlLoader.BringToFront();

            selectedProduct = null;
            licenseFile = string.Empty;
            idPhrase = string.Empty;
            this.lastButtonClicked = null;
            this.lastLicenseResult = null;
            this.implicitConnection = inConnection;
        }

        private void FrmLicenseManager_Load(object sender, EventArgs e)
        {
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from firing again while LoadForm runs, because
            // LoadForm may show modal dialogs that keep processing messages.
            this.timer1.Stop();

            this.progressBar1.Value = 15;
            LoadForm();
        }

        private void LoadForm()
        {
            // May return null, either after calling Application.Exit when no connection could be
            // made, or when the product stays Undefined; selectedProduct then stays null.
            SettingsEntity lastSettingsEntity = this.InitializeProducts(this.cmdArgs);
            DebugSessionHost.Instance.DefaultDebugger.Information("before init licenseinfo");

            this.selectedProduct = lastSettingsEntity;

            this.rpbInstalledProducts.ImageList = this.imageList1;

            DebugSessionHost.Instance.DefaultDebugger.Information("raiseonbarupdate");
            DebugSessionHost.Instance.DefaultDebugger.Information("find installed products");
            this.FindInstalledProducts();

            DebugSessionHost.Instance.DefaultDebugger.Information("raiseonbarupdate");
            try
            {
                // InitializeProducts already closes the splash screen on its normal path; this
                // call is wrapped so any exception it throws is swallowed.
                ALVORIA.CrmDataProvider.Helper.SplashScreen.CloseForm();
            }
            catch 
            { }
            // Selection and hiding the loader run only for a preset button, and failures in either
            // are ignored.
            if (presetProductButton != null)
            {
                try
                {
                    this.HideLoaderPanel();
                    this.SelectProduct(presetProductButton);
                }
                catch { }
            }
        }

        /// <summary>
        /// Resolves which product to manage and prepares the shared connection. For example,
        /// arguments {"gc"} become "GC", which maps to GroupCalendar, and SetManagedConnection then
        /// shows the connection dialog for it. With no arguments or an unknown code, the product
        /// stays Undefined and the user is asked through ProductSelector. A connection passed to
        /// the constructor overrides any argument.
        /// </summary>
        private SettingsEntity InitializeProducts(string[] cmdArgs)
        {
            #region method debug

            MemberDebugger MethodScope = null;
            if (DebugFlags.GetTraceMethods()) { MethodScope = DebugSessionHost.Instance.MainDebugger.StartMemberDebugging("Main"); }

            #endregion

            string queryProduct = "";
            // An empty array leaves the code as "", which matches no case and keeps the product
            // Undefined.
            if (cmdArgs.Length >= 1) queryProduct = cmdArgs[0];
            SettingsEntity lastSettingsEntity = null;
            eProduct product = eProduct.Undefined;

            // ToUpper makes the codes case-insensitive. Some codes share a product: EMS and AT
            // both give ActivityTools, and WMM and DCP both give WordMailMerge.
            switch (queryProduct.ToUpper())
            {
                case ("TI"):
                    product = eProduct.TapiThree;
                    break;
                case ("WMM"):
                    product = eProduct.WordMailMerge;
                    break;
                case ("DCP"):
                    product = eProduct.WordMailMerge;
                    break;
                case ("EMS"):
                    product = eProduct.ActivityTools;
                    break;
                case ("GC"):
                    product = eProduct.GroupCalendar;
                    break;
                case ("AM"):
                    product = eProduct.AutoMerge;
                    break;
                case ("PS"):
                    product = eProduct.PowerSearch;
                    break;
                case ("AL"):
                    product = eProduct.Alerts;
                    break;
                case ("DB"):
                    product = eProduct.Dashboard;
                    break;
                case ("SB"):
                    product = eProduct.RecordCounter;
                    break;
                case ("AT"):
                    product = eProduct.ActivityTools;
                    break; 
                case ("AE"):
                    product = eProduct.Attach;
                    break;
            }

            // The injected connection becomes the shared default, and its Product replaces
            // whatever the argument gave.
            if (this.implicitConnection != null)
            {
                if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("connection parse. queryproduct is " + this.implicitConnection.Product.ToString()); }
                DebugSessionHost.Instance.DefaultManagedConnection = this.implicitConnection;
                product = this.implicitConnection.Product;
            }
            else 
                DebugSessionHost.Instance.DefaultManagedConnection = SetManagedConnection( product );

            // Reaching here with Undefined means neither the argument nor a connection named a
            // product, so the user chooses one and the connection dialog runs for that choice.
            if (product == eProduct.Undefined)
            {
                if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("no connection. queryproduct"); }

                product = ProductSelector.SelectProduct();
                DebugSessionHost.Instance.DefaultManagedConnection = SetManagedConnection( product );
            }


            // The connection is null when the product is still Undefined or when the dialog or
            // connection setup threw an exception.
            if (DebugSessionHost.Instance.DefaultManagedConnection == null)
            {
                if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("no connection. queryproduct"); }

                MessageBox.Show("Licensemanager could not create a connection. Please try to launch the licensemanager from the configuration tool of the desired product", "Fabrikam License Manager");
                // Application.Exit does not stop this method, so the return that follows keeps the
                // caller from going on with a null connection.
                Application.Exit();
                return null;
            }

            ManagedConnection.Instance.ResetConnection();

            

            try
            {
                // Turns method tracing on for the rest of the session. MethodScope in this method
                // was created only if tracing was already on, which is why every later trace call
                // also checks it for null.
                DebugFlags.SetTraceMethods(true);
            }
            catch 
            { }


            if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("createorretrieve specific settingsentity"); }
            // A settings entity is retrieved only for a known product; otherwise null is returned.
            if (product != eProduct.Undefined)
            {
                lastSettingsEntity = SettingsEntity.RetrieveSettingsEntity(product, eProductType.Product, DebugSessionHost.Instance.DefaultManagedConnection, false, false);
            }

            if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("close splashscreen"); }
            ALVORIA.CrmDataProvider.Helper.SplashScreen.CloseForm();

            return lastSettingsEntity;
        }

        /// <summary>
        /// Returns a connection for the product after the user confirms the connection dialog and
        /// the connection is reset with the parameters entered. It returns null for Undefined and
        /// for any exception inside the inner try.
        /// </summary>
        [CrmDataProvider.BrimeZa.MethodName("SetManagedConnection")]
        private static ManagedConnection SetManagedConnection(eProduct inProductKey)
        {
            #region method debug

            MemberDebugger MethodScope = null;
            if (DebugFlags.GetTraceMethods()) { MethodScope = DebugSessionHost.Instance.MainDebugger.StartMemberDebugging("SetManagedConnection"); }

            #endregion

            try
            {
                #region method debug

                if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("start"); }

                #endregion

                eProduct product = inProductKey;

                if (product != eProduct.Undefined)
                {
                    try
                    {

                        ManagedConnection con = ManagedConnection.GetManagedConnection(product, eProductType.Product);
                        // The dialog is seeded with the connection's current InitParameters, and
                        // its result carries the parameters the user entered.
                        InitParameters initParams = con.ShowConnectionDialog(false, con.InitParameters, true, false);
                        // The reset with the dialog's parameters happens before returning, so the
                        // caller gets a connection using what the user entered.
                        con.ResetConnection(initParams);
                        return con;

                    }
                    catch
                    {
                        return null;
                    }
                }
                else
                    return null;


            }
            catch (Exception excp)
            {
                #region method debug

                if (DebugFlags.GetTraceMethods() && MethodScope != null)
                {
                    MethodScope.Error(excp);
                    Exception innerException = excp.InnerException;
                    // Walks the InnerException chain and logs each level until it reaches null.
                    while (innerException != null)
                    {
                        MethodScope.InnerError(innerException);
                        innerException = innerException.InnerException;
                    } 
                }

                #endregion
                MethodScope.LastException = excp;
                // DebugFlags.GetExceptionHandling decides whether the exception is rethrown or
                // null is returned.
                if (DebugFlags.GetExceptionHandling()) { throw excp; }

                #region method debug

                else { if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("ExceptionHandling returning defaultValue of null"); } }

                #endregion
                return null;
            }
            finally
            {
                #region method debug

                // Runs on every exit path, including the early returns, so each member debugging
                // scope that was started is stopped.
                if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.StopMemberDebugging(); }

                #endregion
            }
        }


        /// <summary>
        /// Creates the license info control in code, docks it to the top of
        /// pnlLicenseInfoContainer, and hands it a translator. This runs from the constructor, so
        /// the translator is read from ManagedConnection.Instance before any product connection has
        /// been set up.
        /// </summary>
        private void InitializeLicenseInfo()
        {
            DebugSessionHost.Instance.DefaultDebugger.Information("initlicenseinfo start");
            this.ucLicenseInfo1 = new ALVORIA.CrmDataProvider.UserControls.ucLicenseInfo();
            DebugSessionHost.Instance.DefaultDebugger.Information("initlicenseinfo after new usercontrol");

            // ucLicenseInfo1
            this.ucLicenseInfo1.Dock = System.Windows.Forms.DockStyle.Top;

            this.ucLicenseInfo1.LocalTranslator = ManagedConnection.Instance.DefaultTranslator;

            this.ucLicenseInfo1.Location = new System.Drawing.Point(0, 0);
            this.ucLicenseInfo1.Name = "ucLicenseInfo1";
            this.ucLicenseInfo1.Size = new System.Drawing.Size(603, 470);
            this.ucLicenseInfo1.TabIndex = 22;
            this.ucLicenseInfo1.Visible = true;
            this.ucLicenseInfo1.BorderStyle = System.Windows.Forms.BorderStyle.None;

            this.pnlLicenseInfoContainer.Controls.Add(this.ucLicenseInfo1);
        }

        private void AddButtons(List<RadButtonElement> btns)
        {
            try
            {
                // Invoke is synchronous, so the caller waits until the buttons have been added on
                // the UI thread; any exception is swallowed and may leave only part of the list
                // added.
                if (this.rpbInstalledProducts.InvokeRequired)
                {
                    AddRDPControlDelegate del = new AddRDPControlDelegate(AddButtons);
                    this.rpbInstalledProducts.Invoke(del, btns);
                }
                else
                {
                    foreach (RadButtonElement btn in btns)
                        this.productLayoutPanel.Children.Add(btn);
                }
            }
            catch
            {
                
            }
        
        }

        private void HideLoaderPanel()
        {
            try
            {
                // Marshals synchronously to the UI thread when needed, then swaps the loader for
                // the license container.
                if (this.pnlLoader.InvokeRequired)
                {
                    VoidEvent del = new VoidEvent(HideLoaderPanel);
                    this.pnlLoader.Invoke(del);
                }
                else
                {
                    this.pnlLoader.Hide();
                    this.pnlFullLicContainer.BringToFront();
                }
            }
            catch
            {
            
            }
        }

        /// <summary>
        /// Takes an object so it matches ObjectEvent. When called from another thread it posts
        /// itself with BeginInvoke and returns at once, so the selection happens later. A null
        /// argument does nothing, and any exception is swallowed.
        /// </summary>
        private void SelectProduct(object inRadButtonElement)
        {
            try
            {
                if (inRadButtonElement != null)
                {
                    if (this.rpbInstalledProducts.InvokeRequired)
                    {
                        ObjectEvent del = new ObjectEvent(SelectProduct);
                        this.rpbInstalledProducts.BeginInvoke(del, inRadButtonElement);     
                    }
                    else
                    {
                        // Goes through the click handler, so selecting a product in code has the
                        // same effects as a user click.
                        ButtonSelectProduct_Click((RadButtonElement)inRadButtonElement, new EventArgs());
                    }
                }
            }
            catch (Exception ex)
            { }

        
        }

        private void newBtn_MouseLeave(object sender, EventArgs e)
        {
            // Hides the hover marker and puts back the normal image and gray text unless this
            // button is the selected one. Tag must be a ProductTag, or the cast throws.
            this.pbSel.Visible = false;
            RadButtonElement s = (RadButtonElement)sender;
            if (!((ProductTag)s.Tag).IsSelected)
            {
                s.Image = ((ProductTag)s.Tag).ImageNormal;
                s.ForeColor = Color.DarkGray;
            }
        }

        private void newBtn_MouseMove(object sender, MouseEventArgs e)
        {
            RadButtonElement s = (RadButtonElement)sender;
            // Marker y is the button's top plus the panel's scroll offset plus 4; for example, a
            // top of 40 and an offset height of 10 give y = 54.
            this.pbSel.Location = new Point(2, s.DisplayRectangle.Top + (int)productLayoutPanel.PositionOffset.Height + 4);
            this.pbSel.BringToFront();
            this.pbSel.Visible = true;

            s.Image = ((ProductTag)s.Tag).ImageMouseOver;
            // Same color that SelectItem uses for the selected button.
            s.ForeColor = Color.FromArgb(255, 102, 102, 153);
        }

        /// <summary>
        /// Moves pbHigh to follow the current selection without changing which button is selected.
        /// Casting null succeeds, so the null check covers the case where nothing has been selected
        /// yet.
        /// </summary>
        private void SelectItemFixOffset(object sender)
        {
            RadButtonElement s = (RadButtonElement)sender;
            if (s != null)
            {

                // x is 201 unless the group's content panel is more than 4 pixels taller than the
                // stack panel; for example, heights 300 and 250 give 300 > 254, so x = 181.
                // SelectItem repeats this rule, and the two must match.
                int innerOffset = 201;
                if (this.groupRegistered.ContentPanel.Height > this.productLayoutPanel.Size.Height + 4)
                    innerOffset = 181;
                this.pbHigh.Location = new Point(innerOffset, s.DisplayRectangle.Top + (int)productLayoutPanel.PositionOffset.Height + 15);
            }
        }

        /// <summary>
        /// Unmarks the previous selection, marks this button and shows pbHigh beside it. It does
        /// not set lastButtonClicked; the caller does, after this call, so the previous button can
        /// still be unmarked here.
        /// </summary>
        private void SelectItem(object sender)
        {
            this.pbSel.Visible = false;
            this.pbHigh.Visible = false;
            RadButtonElement s = (RadButtonElement)sender;

            s.Image = ((ProductTag)s.Tag).ImageMouseOver;

            // When the same button is passed again, it is first unmarked here and then marked
            // again below, so it still ends up selected.
            if (lastButtonClicked != null)
            {
                ((ProductTag)lastButtonClicked.Tag).IsSelected = false;
                lastButtonClicked.ForeColor = Color.DarkGray;
                lastButtonClicked.Image = ((ProductTag)lastButtonClicked.Tag).ImageNormal;

            }
            ((ProductTag)s.Tag).IsSelected = true;
            s.ForeColor = Color.FromArgb(255,102,102,153);

            // Same x and y rule as SelectItemFixOffset, with 15 added to the button's top.
            int innerOffset = 201;
            if (this.groupRegistered.ContentPanel.Height > this.productLayoutPanel.Size.Height + 4)
                innerOffset = 181;
            this.pbHigh.Location = new Point(innerOffset, s.DisplayRectangle.Top + (int)productLayoutPanel.PositionOffset.Height + 15);
            this.pbHigh.Visible = true;
            this.pbHigh.BringToFront();

        }

        /// <summary>
        /// Lets the user pick a license file, shows a preview for the selected product, and
        /// installs the key only if the preview confirms and returns a non-empty key. Any exception
        /// is swallowed, and the cursor is reset in finally.
        /// </summary>
        private void btnOpenLicFile_Click(object sender, EventArgs e)
        {
            if (selectedProduct == null)
                return;

            OpenFileDialog dialog = null;

            dialog = new OpenFileDialog();
            dialog.Title = "Open license file";
            dialog.DefaultExt = "*.txt";
            DialogResult dialogResult = dialog.ShowDialog(this);
            // Only Cancel stops here; the file name is used for any other dialog result.
            if (dialogResult == DialogResult.Cancel)
                return;

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                licenseFile = dialog.FileName;
                var fpreview = new FrmLicenseFilePreview(this.licenseFile, this.selectedProduct);
                fpreview.Icon = this.Icon;
                fpreview.ShowDialog();
                if (fpreview.InstallLicense)
                {
                    string locLicenseKey = fpreview.LicenseInfoString;
                    if (!String.IsNullOrEmpty(locLicenseKey))
                        InstallLicense(locLicenseKey);

                }
                else
                    licenseFile = string.Empty; // canceled
            }
            catch (Exception exceptiontoken)
            {
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Closing the form also calls Application.Exit through the Closed handler, and Exit is
            // called here as well.
            this.Close();
            Application.Exit();
        }

        /// <summary>
        /// Stores the key on the selected product's settings under the "licensekeyV2011" setting,
        /// then sets "IsPerUserLicense" from the key's license type, then refreshes the shown
        /// license. An error is shown when the current debug scope reports a LastException after
        /// the store, but the method carries on either way.
        /// </summary>
        void InstallLicense(string inLicenseKey)
        {
            string orgname = string.Empty;
            var productSettingsEnt = selectedProduct;
            Exception lastError = ((MemberDebugger)DebugFlags.GetCurrentScope()).LastException;
            productSettingsEnt.SetValue("licensekeyV2011", inLicenseKey);
            lastError = ((MemberDebugger)DebugFlags.GetCurrentScope()).LastException;
            if (lastError != null)
                MessageBox.Show(lastError.Message, "Error installing license");

            try
            {
                var reqInformation = new LicenseRequiredInformation();
                reqInformation.LicenseKey = inLicenseKey;
                // update peruserlicense value
                LicenseResult.eLicenseType peruser = LicenseTypeResolver.LicenseTypeFromLicensekey(reqInformation);
                // bool.ToString writes "True" or "False"; if the type cannot be worked out, the
                // exception is ignored and the previous flag is kept.
                productSettingsEnt.SetValue("IsPerUserLicense", (peruser == LicenseResult.eLicenseType.PerUser).ToString());

            }
            catch { }

            // Called with null sender and args, so that handler must not depend on them.
            btnUpdate_Click(null, null);
            RefreshCurrentSystemLicense(productSettingsEnt);
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Hands the result to the info control, logging rather than throwing if that fails,
        /// remembers the result, and sets the logo. res must be non-null, since its fields are read
        /// after the try.
        /// </summary>
        private void ShowSystemLicenseInformation(LicenseResult res)
        {
            DebugSessionHost.Instance.DefaultDebugger.Information("Assing license info");
            try
            {
                ucLicenseInfo1.LicenseResult = res;
            }
            catch (Exception ex)
            {
                DebugSessionHost.Instance.DefaultDebugger.Error("assing failed", ex);
            
            }

            lastLicenseResult = res;

            if (
                res.LicenseState == LicenseResult.eLicenseStates.OK
                || res.LicenseState == LicenseResult.eLicenseStates.TakenOut
                )
            {
                // The image key is "Logo" plus the product name; for example, ProductName "Alerts"
                // gives "LogoAlerts".
                this.pbLogo.Image = ImageResources.GetImage("Logo" + res.ProductName);
            }
            else
            {
                this.pbLogo.Image = ImageResources.GetImage("Logo" + res.ProductName);

            }

        }




        /// <summary>
        /// Handles both clicks and programmatic selection: marks the button, makes its ProductTag's
        /// settings the selected product, points the shared connection at that product, resets its
        /// license and refreshes the display. When DebugFlags.GetExceptionHandling is on, failures
        /// outside the inner try are rethrown.
        /// </summary>
        [CrmDataProvider.BrimeZa.MethodName("ButtonSelectProduct_Click")]
        private void ButtonSelectProduct_Click(object sender, EventArgs e)
        {
            #region method debug

            MemberDebugger MethodScope = null;
            if (DebugFlags.GetTraceMethods()) { MethodScope = DebugFlags.GetMainDebugger().StartMemberDebugging("ButtonSelectProduct_Click", null); }

            #endregion
            try
            {
                this.Cursor = Cursors.WaitCursor;


                #region method debug

                if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("Grabbing button info"); }

                #endregion

                // A button whose Text is null is ignored entirely; nothing is selected and no
                // refresh happens.
                if (((RadButtonElement)sender).Text != null)
                {
                    SelectItem(sender);

                    #region method debug

                    if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("Hiding controls for update"); }

                    #endregion

                    // Set after SelectItem, so that call could still unmark the previously
                    // selected button.
                    lastButtonClicked = (RadButtonElement)sender;

                    Cursor.Current = Cursors.WaitCursor;

                    try
                    {
                        #region method debug

                        if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("Get tag"); }

                        #endregion

                        var settingsEntity = ((ProductTag)((RadButtonElement)sender).Tag).SettingsEntity;

                        #region method debug

                        if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("Settings for " + settingsEntity.Product.ToString()); }

                        #endregion

                        this.selectedProduct = settingsEntity;

                        #region method debug

                        if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("Assign to connection"); }

                        #endregion

                        // The product is switched before ResetLicense, so the next license check
                        // targets the newly selected product.
                        ManagedConnection.Instance.Product = settingsEntity.Product;

                        DebugSessionHost.Instance.DefaultManagedConnection.ResetLicense();

                        #region method debug

                        if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("Refreshing license"); }

                        #endregion

                        try
                        {
                            // Refresh failures are swallowed, so the info panel can keep showing
                            // the earlier result.
                            RefreshCurrentSystemLicense(this.selectedProduct);
                        }
                        catch
                        { }

                        #region method debug

                        if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("Enable dialog"); }

                        #endregion

                        // The loader is hidden even when the refresh failed.
                        HideLoaderPanel();
                        // lastButtonClicked is now the sender, so this second call unmarks and
                        // marks the same button again, leaving it selected and placing pbHigh
                        // again once the refresh is done.
                        if (lastButtonClicked != null)
                            SelectItem(lastButtonClicked);
                    }
                    catch (Exception exceptiontoken)
                    {
                        #region method debug

                        if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Error("License failed to display ", exceptiontoken); }

                        #endregion
                    }

                    Cursor.Current = Cursors.Default;
                }

                
                #region method debug

                if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("finished"); }

                #endregion
            }
            catch (Exception ex)
            {
                #region method debug

                if (DebugFlags.GetTraceMethods() && MethodScope != null) 
                {
                    MethodScope.Error(ex);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        MethodScope.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    MethodScope.LastException = ex; 
                }

                #endregion
                if (DebugFlags.GetExceptionHandling())
                    throw ex; 

                #region method debug

                else
                {
                    if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.Information("ExceptionHandling returning"); }
                }

                #endregion
            }
            finally
            {
                // Puts the form cursor back on every path.
                this.Cursor = Cursors.Default;

                if (DebugFlags.GetTraceMethods() && MethodScope != null) { MethodScope.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Matches a key name without regard to case and returns its display string; for example,
        /// "AlertsFour" lowercases to "alertsfour" and gets the Alerts display string. Unknown keys
        /// come back unchanged, and a null key throws at ToLower.
        /// </summary>
        public string TranslateProductName(string inKeyName)
        {
            if (inKeyName.ToLower() == "tapithree")
                return "Telephone Integration for MS CRM 5.0";
            if (inKeyName.ToLower() == "wordmailmergethree")
                return "Documents Core Pack for MS CRM 5.0";
            if (inKeyName.ToLower() == "emailsignaturethree")
                return "EmailTools for MS CRM 5.0";
            if (inKeyName.ToLower() == "groupcalendarthree")
                return "GroupCalendar for MS CRM 5.0";
            if (inKeyName.ToLower() == "automergethree")
                return "AutoMerge for MS CRM 5.0";
            if (inKeyName.ToLower() == "powersearchthree")
                return "PowerSearch for MS CRM 5.0";
            if (inKeyName.ToLower() == "autosignaturethree")
                return "EmailTools for MS CRM 5.0";
            if (inKeyName.ToLower() == "alertsfour")
                return "Alerts for MS CRM 5.0";
            if (inKeyName.ToLower() == "dashboardfour")
                return "Dashboard for MS CRM 5.0";
            if (inKeyName.ToLower() == "recordcounterfive")
                return "RecordCounter for MS CRM 5.0";

            return inKeyName;
        }

        /// <summary>
        /// Closing this form ends the whole application.
        /// </summary>
        private void FrmLicenseManager_Closed(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void btnEditDevices_Click(object sender, EventArgs e)
        {
            // The dialog gets the most recent license result, and the license is checked again
            // only when the dialog reports that devices were updated.
            FrmDeviceLicenses fDevices = new FrmDeviceLicenses(lastLicenseResult);
            fDevices.Icon = this.Icon;
            fDevices.ShowDialog();
            if (fDevices.DevicesUpdated)
            {
                RefreshCurrentSystemLicense(this.selectedProduct);
            }
        }

        /// <summary>
        /// Chooses an assembly to check the license against, based on the product and loaded from
        /// the information path P (for example, GroupCalendar loads P\bin\GroupCalender.dll). Other
        /// products, or a failed load, fall back to the executing assembly. The product comes from
        /// the selectedProduct field and the se argument is not read, so callers must set
        /// selectedProduct first.
        /// </summary>
        private void RefreshCurrentSystemLicense(SettingsEntity se)
        {
            Assembly assembl = null;
            
            try
            {
                switch (selectedProduct.Product)
                {
                    case eProduct.AutoMerge: 
                        // ReflectionOnlyLoadFrom loads the file for inspection only; a missing or
                        // invalid file throws and is handled below.
                        assembl = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetInformationPath() + "/");
                        break;
                    case eProduct.GroupCalendar:
                        assembl = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetInformationPath() + "\\bin\\GroupCalender.dll");
                        break;
                    case eProduct.PowerSearch:
                        assembl = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetInformationPath() + "\\bin\\PowerSearchConfiguration.exe");
                        break;
                    case eProduct.TapiThree:
                        assembl = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetInformationPath() + "\\TelephoneIntegrationServerConfig.exe");
                        break;
                    case eProduct.WordMailMerge:
                        assembl = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetInformationPath() + "\\bin\\DocumentsCorePackServer.dll");
                        break;
                    case eProduct.ActivityTools:
                        assembl = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetInformationPath() + "\\bin\\ActivityTools.dll");
                        break;
                    case eProduct.Attach:
                        assembl = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetInformationPath() + "\\AttachmentServiceConfiguration.exe");
                        break;
                    default:
                        assembl = Assembly.GetExecutingAssembly();
                        break;
                }
                
            }
            catch (Exception err)
            {
                assembl = Assembly.GetExecutingAssembly();
                DebugSessionHost.Instance.DefaultDebugger.Information("GetAssembly error: " + err.ToString());
            }

            // The result is stored before it is displayed, so the devices dialog always gets the
            // latest check.
            LicenseResult res = DebugSessionHost.Instance.DefaultManagedConnection.CheckLicense(selectedProduct.Product, assembl);
            this.lastLicenseResult = res;
            DebugSessionHost.Instance.DefaultDebugger.Information("CheckCurrentLicense: " + System.Reflection.Assembly.GetExecutingAssembly().ToString());

            // Device management is offered only for Device-type licenses.
            this.btnEditDevices.Visible = (res.LicenseType == LicenseResult.eLicenseType.Device);
            
            ShowSystemLicenseInformation(res);

            // The header joins the organisation name and the accessible server name with "@".
            lblHeaderSystemLicense.Text = "Current system information - " + ManagedConnection.Instance.InitParameters.OrganisationName + "@" + ManagedConnection.Instance.InitParameters.AccessibleCrmServerName;
        }

        private void radButtonElement1_Click(object sender, EventArgs e)
        {

        }

        private void FrmLicenseManager_SizeChanged(object sender, EventArgs e)
        {
            // Resizing can change the panel heights that choose the highlight's x, so the
            // highlight is placed again.
            SelectItemFixOffset(lastButtonClicked);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only when disposing is true; base.Dispose always
            // runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        #region FrmLicenseManager Windows Form Designer generated code

        /// <summary>
        /// Designer-owned container that Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel pnlPicture;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.PictureBox pbLogo;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Button btnClose;
        /// <summary>
        /// Panel bar holding the product buttons; its handle is forced in the constructor so
        /// InvokeRequired checks on it work.
        /// </summary>
        private Telerik.WinControls.UI.RadPanelBar rpbInstalledProducts;
        /// <summary>
        /// Its content panel height decides the highlight's x in SelectItem and
        /// SelectItemFixOffset.
        /// </summary>
        private Telerik.WinControls.UI.RadPanelBarGroupElement groupRegistered;
        private System.Windows.Forms.Panel panel12;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement3;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement4;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement5;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement6;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement7;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement8;
        /// <summary>
        /// Hover marker placed by newBtn_MouseMove and hidden on mouse leave and on selection.
        /// </summary>
        private System.Windows.Forms.PictureBox pbSel;
        /// <summary>
        /// Selection highlight placed beside the chosen button.
        /// </summary>
        private System.Windows.Forms.PictureBox pbHigh;
        private System.Windows.Forms.Panel pnlFullLicContainer;
        private System.Windows.Forms.Panel pnlLicenseInfo;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Panel pnlLicenseInfoContainer;
        private System.Windows.Forms.Button btnEditDevices;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Button btnOpenLicFile;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Loader shown while loading and hidden by HideLoaderPanel.
        /// </summary>
        private System.Windows.Forms.Panel pnlLoader;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel13;
        private System.Windows.Forms.Label lblHeaderSystemLicense;
        private System.Windows.Forms.TextBox tbLicFile;
        /// <summary>
        /// One-shot timer that starts LoadForm one second after construction.
        /// </summary>
        private System.Windows.Forms.Timer timer1;

        #endregion

    }

}
