/*
 * Shows a license file to the user and lets them decide whether to install it. The constructor
 * builds the license view, reads the file, extracts the key from its text, picks an assembly for
 * the selected product and has the license service check the key against it. The result goes to
 * the view and to SelectedLicense, and the buttons are shown or hidden from it. Install and Cancel
 * set InstallLicense and close, so the caller reads both properties after ShowDialog returns.
 * Editing devices or filling in a missing per-user field reruns the whole check.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.Licensing;
using System.IO;
using System.Reflection;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.CrmDataProvider.UserControls;

namespace ALVORIA.LicenseManager.Forms
{
    public partial class FrmLicenseFilePreview : Form
    {

        /// <summary>
        /// Key text cut out of the file by ShowLicenseFromFile and passed to the license check.
        /// </summary>
        private string licenseInfoString = string.Empty;
        /// <summary>
        /// Path kept so the per-user check can reload the same file after changing the settings.
        /// </summary>
        private string licensePath = string.Empty;

        /// <summary>
        /// Null until ShowLicenseFromFile stores the check result; the caller reads it after the
        /// dialog closes.
        /// </summary>
        public LicenseResult SelectedLicense { get; set; }
        public FrmLicenseFilePreview(string inLicenseFile, SettingsEntity selectedProduct)
        {
            // InitializeComponent must run first because InitializeLicenseInfo adds the view to
            // panel6, and the view must exist before ShowLicenseFromFile assigns its
            // LicenseResult.
            InitializeComponent();
            InitializeLicenseInfo();

            SelectedLicense = null;
            // Both inputs are kept so btnEditDevices_Click can rerun the check with the same file
            // and product.
            inputSelectedProduct = selectedProduct;
            inputLicenseFile = inLicenseFile;
            licensePath = inLicenseFile;
            ShowLicenseFromFile(inLicenseFile, selectedProduct);
            // Install is offered only when the state is NoValidLicense and the license was not
            // issued for the friendly organisation name.
            btnInstLicense.Visible = ucLicenseInfo1.LicenseResult.LicenseState == LicenseResult.eLicenseStates.NoValidLicense && orgFriendlyLic == false;
            btnEditDevices.Visible = ucLicenseInfo1.LicenseResult.LicenseType == LicenseResult.eLicenseType.annualDeviceLicense;
            


        }


        private void InitializeLicenseInfo()
        {
            // ucLicenseInfo1 is declared with the other controls but built here, with the default
            // translator, rather than in InitializeComponent.
            this.ucLicenseInfo1 = new ucLicenseInfo();
            this.ucLicenseInfo1.Dock = System.Windows.Forms.DockStyle.Top;
            this.ucLicenseInfo1.LocalTranslator = ManagedConnection.Instance.DefaultTranslator;
            this.ucLicenseInfo1.Location = new System.Drawing.Point(0, 0);
            this.ucLicenseInfo1.Name = "ucLicenseInfo1";
            this.ucLicenseInfo1.Size = new System.Drawing.Size(596, 470);
            this.panel6.Controls.Add(this.ucLicenseInfo1);
        }


        /// <summary>
        /// Same value as licensePath; this copy is the one the device editing path reads.
        /// </summary>
        private string inputLicenseFile = "";

        private void ShowLicenseFromFile(string inLicenseFile, SettingsEntity selectedProduct)
        {


            StreamReader sr = File.OpenText(inLicenseFile);
            string licenseContent = sr.ReadToEnd();
            sr.Close();
            // Removing spaces lets the prefixes match with or without spaces around "=", but it
            // also strips any spaces inside the key.
            licenseContent = licenseContent.Replace(" ", "");
            

            string keyPrefix = string.Empty;
            // The presence of "value" selects the format. Example: <add key="License"
            // value="ABC123" /> becomes <addkey="License"value="ABC123"/>, the prefix value=" is
            // found, the text after it is cut at the next quote and lic is ABC123.
            if (licenseContent.Contains("value"))
                keyPrefix = "value=\"";
            else
                keyPrefix = "\"key\"=\"";

            // The search is case-insensitive, while the Contains test above is not.
            int ind = licenseContent.ToLower().IndexOf(keyPrefix.ToLower());
            ind += keyPrefix.Length;
            string lic = licenseContent.Substring(ind);
            lic = lic.Substring(0, lic.IndexOf("\""));
            if (keyPrefix == "value=\"" && lic.IndexOf("\"") != -1) lic = lic.Substring(0, lic.IndexOf("\""));

            LicenseInfoString = lic;


            Assembly selectedAssembly = null;

            try
            {
                // Each product is checked against its own binary under the installation path,
                // loaded reflection-only; a product not listed here leaves selectedAssembly null
                // for the check.
                switch (selectedProduct.Product)
                {
                        
                    case eProduct.SkypeContactCenter:
                        selectedAssembly = Assembly.GetExecutingAssembly();
                        break;
                    case eProduct.TitanGroupCalendar:
                        selectedAssembly = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetTitanInstallationPath() + "\\bin\\GroupCalendar.dll");
                        break;
                    case eProduct.PowerSearch:
                        selectedAssembly = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetTitanInstallationPath() + "\\bin\\PowerSearchConfiguration.dll");
                        break;
                    case eProduct.SkypeIntegration:
                        selectedAssembly = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetTitanInstallationPath() + "\\TelephoneIntegrationServerConfig.exe");
                        break;
                    case eProduct.TitanDocumentsCore:
                        selectedAssembly = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetTitanInstallationPath() + "\\bin\\DocumentsCorePackServer.dll");
                        break;
                    case eProduct.TitanActivityTools:
                        selectedAssembly = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetTitanInstallationPath() + "\\bin\\ActivityTools.dll");
                        break;
                    case eProduct.SmartBar:
                        selectedAssembly = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetTitanInstallationPath() + "\\SmartBarServerConfig.exe");
                        break;
                    case eProduct.TitanAttachmentExtractor:
                        selectedAssembly = Assembly.ReflectionOnlyLoadFrom(InstallPaths.GetTitanInstallationPath() + "\\AttachmentExtractorConfiguration.exe");
                        break;
                }
            }
            catch (Exception)
            {
                // If the product binary cannot be loaded, the check falls back to this program's
                // assembly.
                selectedAssembly = Assembly.GetExecutingAssembly();
            }

            // The service is reset so the result reflects only the key read from this file.
            DebugSessionHost.Instance.LicenseService.ResetLicense();
            LicenseResult out1 = DebugSessionHost.Instance.LicenseService.CheckLicense(selectedProduct.Product, selectedAssembly, LicenseInfoString);
            DebugSessionHost.Instance.DefaultDebugger.Information("CheckCurrentLicense: " + Assembly.GetExecutingAssembly().ToString());
            // The warning covers both the decryption state and the matching message text; the
            // result is still shown afterwards.
            if (out1.LicenseState == LicenseResult.eLicenseStates.DecryptionProblemsWithValidSignature || out1.LicenseMessage == "License could not be decrypted")
            {
                MessageBox.Show("This license is in an incompatible format! It might be a license for a previous CRM Version. Please contact support@vendor.example for a valid license file", "License Manager could not read license file");
            }
            ucLicenseInfo1.LicenseResult = out1;
            this.SelectedLicense = out1;

            // Reset on each run so a rerun does not keep an earlier friendly-name result.
            orgFriendlyLic = false;
            // Any exception here is swallowed, which also skips the per-user check.
            try
            {
                // Example: required unique name org01 and friendly name Sales Org; a granted value
                // of Sales Org differs from org01 but equals the friendly name, so the install
                // button is hidden.
                if (out1.GrantedLicensedBU.ToString() != out1.LicenseRequestInfo.RequiredLicensedBU && out1.GrantedLicensedBU.ToString() == out1.LicenseRequestInfo.RequiredLicensedBUFriendlyName)
                {
                    MessageBox.Show("Your license is issued for the friendly organisation name instead of the unique name! Please contact your vendor!", "License problem");
                    orgFriendlyLic = true;
                }

                CheckPerUserFieldIsDefined(out1, selectedProduct);
            }
            catch 
            {
            }
        }
        public string LicenseInfoString
        {
            get { return licenseInfoString; }
            set { licenseInfoString = value; }
        }

        private bool installLicense;
        /// <summary>
        /// Set only by the two buttons; stays false if the window is closed in any other way.
        /// </summary>
        public bool InstallLicense
        {
            get { return installLicense; }
            set { installLicense = value; }
        }

        /// <summary>
        /// Closing a dialog ends ShowDialog without disposing the form, so the caller can still read
        /// InstallLicense and SelectedLicense. (Mono leaves the owner disabled after a dialog that is
        /// only hidden.)
        /// </summary>
        private void btnInstLicense_Click(object sender, EventArgs e)
        {
            InstallLicense = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cleared explicitly so a cancelled dialog never reports an install.
            InstallLicense = false;
            this.Close();
        }

        private void CheckPerUserFieldIsDefined(LicenseResult res, SettingsEntity se)
        {

            try
            {
                // Only per-user licenses need a settings field; for every other type it is cleared
                // below.
                if (res.LicenseType == LicenseResult.eLicenseType.perUserLicense)
                {
                    string defField = se.GetValue("perUserLicenseField", "");
                    if (string.IsNullOrEmpty(defField))
                    {

                        // The result is fixed at Yes, so a missing field is always filled in.
                        DialogResult result1 = DialogResult.Yes;
                        if (result1 == DialogResult.Yes)
                        {
                            // Example: a display name of PowerSearch gives the field name
                            // alvoria_peruserlicensingpowersearch.
                            string tempPrefix = "alvoria_perUserLicensing" + ManagedConnection.Instance.ProductDisplayName;
                            tempPrefix = tempPrefix.ToLower();
                            se.SetValue("perUserLicenseField", tempPrefix);
                            se.Refresh();
                            // The rerun ends only if GetValue now returns the stored name;
                            // otherwise this branch calls ShowLicenseFromFile again.
                            ShowLicenseFromFile(licensePath,se);
                        }
                    }
                }
                else
                {
                    se.SetValue("perUserLicenseField", "");
                }

            }
            catch
            {
                
            }


        }

        /// <summary>
        /// Opens the device editor modally for the license currently shown.
        /// </summary>
        private void btnEditDevices_Click(object sender, EventArgs e)
        {
            FrmDeviceLicenses frm = new FrmDeviceLicenses(this.ucLicenseInfo1.LicenseResult);
            frm.Icon = this.Icon;
            frm.ShowDialog();
            if (frm.DevicesUpdated)
            {
                // After a device change the file is checked again, and only the install button is
                // re-evaluated; Edit devices keeps its visibility from the constructor.
                ShowLicenseFromFile(inputLicenseFile,inputSelectedProduct);
                btnInstLicense.Visible = ucLicenseInfo1.LicenseResult.LicenseState == LicenseResult.eLicenseStates.NoValidLicense && orgFriendlyLic == false;                
            }
        }
        private SettingsEntity inputSelectedProduct = null;
        /// <summary>
        /// Set by ShowLicenseFromFile when the granted organisation matches only the friendly name,
        /// and it keeps the install button hidden.
        /// </summary>
        private bool orgFriendlyLic = false;


    }
}
