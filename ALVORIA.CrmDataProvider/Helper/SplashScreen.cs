using System.Linq;
using System.Windows.Forms;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// The splash screen of a program that is starting; CloseForm closes it once the program is ready.
    /// </summary>
    public class SplashScreen : Form
    {
        /// <summary>
        /// Closes the splash screens that are open.
        /// </summary>
        public static void CloseForm()
        {
            foreach (SplashScreen splashScreen in Application.OpenForms.OfType<SplashScreen>().ToList())
            {
                splashScreen.Close();
            }
        }
    }
}
