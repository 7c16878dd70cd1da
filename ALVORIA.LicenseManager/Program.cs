using System;
using System.Windows.Forms;
using ALVORIA.LicenseManager.Forms;

namespace ALVORIA.LicenseManager
{
    static class Program
    {
        /// <summary>
        /// Starts the licence manager for the product whose code is the first argument (DCP, AL, ...);
        /// without one, it asks for the product.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new FrmLicenseManager(args));
        }
    }
}
