using System.Drawing;
using System.IO;

namespace ALVORIA.LicenseManager
{
    /// <summary>
    /// The licence manager's images (Images/&lt;name&gt;.png, such as Logo&lt;product&gt;), embedded in it.
    /// </summary>
    public static class ImageResources
    {
        /// <summary>
        /// The image of the name, or null where there is none.
        /// </summary>
        public static Image GetImage(string inName)
        {
            Stream stream = typeof(ImageResources).Assembly.GetManifestResourceStream("ALVORIA.LicenseManager.Images." + inName + ".png");
            return stream == null ? null : new Bitmap(stream);
        }
    }
}
