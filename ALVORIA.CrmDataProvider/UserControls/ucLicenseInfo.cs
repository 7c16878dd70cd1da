using System;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.Licensing;
using CrmTranslator;

namespace ALVORIA.CrmDataProvider.UserControls
{
    /// <summary>
    /// Shows the result of a licence check: the product, the state, type and message of the licence,
    /// the key checked, the organization it was checked for and the one it is granted for, and the
    /// user's access. The captions are labels of the LocalTranslator (named as the result's members),
    /// where one is set.
    /// </summary>
    public class ucLicenseInfo : UserControl
    {
        private readonly Label info = new Label();
        private LicenseResult licenseResult;

        public ucLicenseInfo()
        {
            info.Dock = DockStyle.Fill;
            info.Font = new Font("Segoe UI", 10F);
            info.Padding = new Padding(8);
            Controls.Add(info);
        }

        public Translator LocalTranslator { get; set; }

        public LicenseResult LicenseResult
        {
            get { return licenseResult; }
            set
            {
                licenseResult = value;
                info.Text = Line("ProductName", "Product", value.ProductName)
                    + Line("LicenseState", "License state", value.LicenseState)
                    + Line("LicenseType", "License type", value.LicenseType)
                    + Line("LicenseMessage", "Message", value.LicenseMessage)
                    + Line("LicenseKey", "License key", value.LicenseRequestInfo.LicenseKey)
                    + Line("RequiredLicensedBU", "Organisation", value.LicenseRequestInfo.RequiredLicensedBU)
                    + Line("GrantedLicensedBU", "Licensed organisation", value.GrantedLicensedBU)
                    + Line("UserAccessState", "User access", value.UserAccessState);
            }
        }

        private string Line(string inName, string inCaption, object inValue)
        {
            string caption = LocalTranslator == null ? inCaption : LocalTranslator.GetString(inName, inCaption);
            return caption + ": " + inValue + Environment.NewLine;
        }
    }
}
