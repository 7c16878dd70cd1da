using System.Drawing;
using ALVORIA.CrmDataProvider.Titan.Settings;

namespace ALVORIA.LicenseManager
{
    /// <summary>
    /// What a product's button carries: the product's settings, its images with and without the mouse
    /// over it, and whether it is the selected product.
    /// </summary>
    public class ProductTag
    {
        public SettingsEntity SettingsEntity { get; set; }

        public Image ImageNormal { get; set; }

        public Image ImageMouseOver { get; set; }

        public bool IsSelected { get; set; }
    }
}
