using System.Windows.Forms;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.UserControls;

namespace ALVORIA.LicenseManager.Forms
{
    /// <summary>
    /// The devices of a device licence. The devices are read from the key once it is decrypted, and
    /// no key is here (see ManagedConnection.CheckLicense): it shows the licence, no device is
    /// listed, and so none is updated.
    /// </summary>
    public class FrmDeviceLicenses : Form
    {
        public FrmDeviceLicenses(LicenseResult inLicenseResult)
        {
            Text = "Device licenses";
            ucLicenseInfo info = new ucLicenseInfo();
            info.Dock = DockStyle.Fill;
            info.LicenseResult = inLicenseResult;
            Controls.Add(info);
        }

        public bool DevicesUpdated { get; private set; }
    }
}
