/*
 * ComboBox with one extra string property, SettingName, which the designer's property grid lists
 * under the "Custom Settings" category.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace DocumentsCorePackServerConfig.Classes
{
    class AdvancedComboBox : ComboBox
    {
        private string settingName;

        [Category("Custom Settings"), Description("Name of the setting in SettingsController")]
        public string SettingName
        {
            get { return settingName; }
            set { settingName = value; }
        }
    }
}
