using System.Windows.Forms;
using System.ComponentModel;

namespace DocumentsCorePackServerConfig.Classes
{
    /// <summary>
    /// Text box carrying the name of the SettingsController setting it edits.
    /// </summary>
    public class AdvancedTextBox : System.Windows.Forms.TextBox
    {
        [Category("Custom Settings"), Description("Name of the setting in SettingsController")]
        public string SettingName { get { return this.settingName; } set { this.settingName = value; } }
        private string settingName;
    }
}
