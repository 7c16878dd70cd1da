/*
 * A Windows Forms check box that also carries a string property, shown under "Custom Settings" in
 * the designer's property grid.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace DocumentsCorePackServerConfig.Classes
{
    public class AdvancedCheckBox : System.Windows.Forms.CheckBox
    {
       [Category("Custom Settings"), Description("Name of the setting in SettingsController")]
        public string SettingName { get { return this.settingName; } set { this.settingName = value; } }
        private string settingName;
    }



}
