// Stand-in for the Telerik WinForms controls, which cannot be had here: only the types and members the
// programs use, on plain WinForms controls. An element's Visibility shows or hides its control.
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum ElementVisibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// A label whose Visibility, as the Telerik elements have it, shows or hides it.
    /// </summary>
    public class RadLabelElement : Label
    {
        public ElementVisibility Visibility
        {
            get { return Visible ? ElementVisibility.Visible : ElementVisibility.Collapsed; }
            set { Visible = value == ElementVisibility.Visible; }
        }
    }

    public class RadTabStrip : TabControl
    {
    }

    public class TabItem : TabPage
    {
    }

    public class RadButton : Button
    {
    }

    public class RadSplitButton : Button
    {
    }

    public class RadMenuItem : ToolStripMenuItem
    {
    }
}
