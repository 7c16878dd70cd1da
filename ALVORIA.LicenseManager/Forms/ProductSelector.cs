using System.Windows.Forms;
using ALVORIA.CrmDataProvider.Titan.Settings;

namespace ALVORIA.LicenseManager.Forms
{
    /// <summary>
    /// Asks for the product, where the licence manager was started without a known product code.
    /// </summary>
    public class ProductSelector : Form
    {
        /// <summary>
        /// The products whose licences the licence manager manages, as its product codes name them.
        /// </summary>
        public static readonly eProduct[] Products = { eProduct.TapiThree, eProduct.WordMailMerge, eProduct.ActivityTools,
            eProduct.GroupCalendar, eProduct.AutoMerge, eProduct.PowerSearch, eProduct.Alerts, eProduct.Dashboard,
            eProduct.RecordCounter, eProduct.Attach };

        private readonly ListBox products = new ListBox();

        private ProductSelector()
        {
            Text = "Select the product";
            StartPosition = FormStartPosition.CenterScreen;
            products.Name = "products";
            products.Dock = DockStyle.Fill;
            foreach (eProduct product in Products)
            {
                products.Items.Add(product);
            }
            products.SelectedIndex = 0;
            Button ok = new Button();
            ok.Text = "OK";
            ok.Dock = DockStyle.Bottom;
            ok.DialogResult = DialogResult.OK;
            Controls.Add(products);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        /// <summary>
        /// The product chosen, or Undefined where the dialog is closed without one.
        /// </summary>
        public static eProduct SelectProduct()
        {
            using (ProductSelector selector = new ProductSelector())
            {
                return selector.ShowDialog() == DialogResult.OK ? (eProduct)selector.products.SelectedItem : eProduct.Undefined;
            }
        }
    }
}
