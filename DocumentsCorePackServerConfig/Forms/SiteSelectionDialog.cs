/*
 * Builds a small site-picker dialog entirely in code. When the dialog loads, it calls the server's
 * Webs.asmx GetAllSubWebCollection with the controller's SharePoint credentials, and adds a client
 * certificate for HTTPS. Each returned web's Url attribute becomes one list entry. After OK,
 * SpsUrl gives the selected entry. Any failure during loading is shown in a message box, and the
 * dialog stays open with whatever entries were added so far.
 */
namespace DocumentsCorePackServerConfig.Forms
{
    using System;
    using System.Drawing;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;
    using System.Xml;
    using DocumentsCorePackServerConfig.Controller;
    using DocumentsCorePackServerConfig.WebsSvc;

    /// <summary>
    /// Lists the webs of the SharePoint server, its root among them (Webs.asmx); OK gives the address of the one
    /// chosen.
    /// </summary>
    public class SiteSelectionDialog : Form
    {
        private readonly ListBox sites = new ListBox();
        private readonly string server;
        private readonly bool https;
        private readonly string certPath;

        public SiteSelectionDialog(string server, bool https, string certPath, string installDir)
        {
            this.server = server;
            this.https = https;
            this.certPath = certPath;
            ClientSize = new Size(480, 320);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            sites.Location = new Point(8, 8);
            sites.Size = new Size(464, 270);
            // Setting DialogResult on the buttons makes a click close the dialog with that result,
            // so no click handlers are needed.
            Button ok = new Button { Text = "OK", Location = new Point(304, 286), DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", Location = new Point(392, 286), DialogResult = DialogResult.Cancel };
            Controls.Add(sites);
            Controls.Add(ok);
            Controls.Add(cancel);
            Load += OnLoad;
        }

        public string SpsUrl
        {
            // The result is null when nothing is selected, even if the user pressed OK.
            get { return sites.SelectedItem as string; }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            try
            {
                string root = (https ? "https://" : "http://") + server;
                Webs webs = new Webs();
                webs.Url = root + "/_vti_bin/Webs.asmx";
                webs.Credentials = SettingsController.Instance.SharePointCredentials;
                if (https)
                    webs.ClientCertificates.Add(X509Certificate.CreateFromCertFile(certPath));
                // A node without a Url attribute throws, which leaves the entries added before it
                // in the list.
                foreach (XmlNode web in webs.GetAllSubWebCollection().ChildNodes)
                    sites.Items.Add(web.Attributes["Url"].Value);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
