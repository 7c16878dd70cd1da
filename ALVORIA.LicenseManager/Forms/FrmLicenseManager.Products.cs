using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Telerik.WinControls.Layouts;
using Telerik.WinControls.UI;

namespace ALVORIA.LicenseManager.Forms
{
    public partial class FrmLicenseManager
    {
        /// <summary>
        /// Puts the list of products into the group of the panel bar: a scroll viewer around the
        /// layout panel that stacks the product buttons.
        /// </summary>
        private void FormatRadPane()
        {
            this.productLayoutPanel = new StackLayoutPanel();
            this.scrollViewer = new RadScrollViewer();
            this.scrollViewer.Dock = DockStyle.Fill;
            this.scrollViewer.Controls.Add(this.productLayoutPanel);
            this.scrollViewer.Scroll += new EventHandler<ScrollPanelEventArgs>(this.scrollViewer_Scroll);
            this.groupRegistered.ContentPanel.Controls.Add(this.scrollViewer);
        }

        /// <summary>
        /// One button for each product of the licence manager whose settings the organization holds
        /// (installed there), carrying them in its ProductTag; the button of the product the program
        /// was started for (selectedProduct) is the preset one. Without a connection there are none.
        /// </summary>
        private void FindInstalledProducts()
        {
            if (DebugSessionHost.Instance.DefaultManagedConnection == null)
            {
                return;
            }
            List<RadButtonElement> buttons = new List<RadButtonElement>();
            foreach (eProduct product in ProductSelector.Products)
            {
                SettingsEntity settings = this.selectedProduct;
                if (settings == null || settings.Product != product)
                {
                    settings = SettingsEntity.RetrieveSettingsEntity(product, eProductType.Product, DebugSessionHost.Instance.DefaultManagedConnection, false, false);
                }
                if (settings == null)
                {
                    continue;
                }
                ProductTag tag = new ProductTag();
                tag.SettingsEntity = settings;
                tag.ImageNormal = ImageResources.GetImage("Logo" + product);
                tag.ImageMouseOver = tag.ImageNormal;
                RadButtonElement button = new RadButtonElement();
                button.Text = product.ToString();
                button.Tag = tag;
                button.Image = tag.ImageNormal;
                button.ImageAlign = ContentAlignment.MiddleLeft;
                button.ForeColor = Color.DarkGray;
                button.FlatStyle = FlatStyle.Flat;
                button.Size = new Size(190, 32);
                button.Click += new EventHandler(this.ButtonSelectProduct_Click);
                button.MouseMove += new MouseEventHandler(this.newBtn_MouseMove);
                button.MouseLeave += new EventHandler(this.newBtn_MouseLeave);
                buttons.Add(button);
                if (settings == this.selectedProduct)
                {
                    this.presetProductButton = button;
                }
            }
            this.AddButtons(buttons);
        }
    }
}
