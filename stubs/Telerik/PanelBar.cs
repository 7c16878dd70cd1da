// Stand-in for the Telerik WinForms controls, which cannot be had here: the panel bar of the licence manager
// (a bar holding a group, whose content panel holds a scroll viewer around a stack of button elements), on
// plain WinForms controls, with only the members the licence manager uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// A bar of groups down one side of a form.
    /// </summary>
    public class RadPanelBar : Panel
    {
        public ImageList ImageList { get; set; }
    }

    /// <summary>
    /// A group of a panel bar: its Text as a header above its ContentPanel.
    /// </summary>
    public class RadPanelBarGroupElement : Panel
    {
        private readonly Label header = new Label();

        public RadPanelBarGroupElement()
        {
            ContentPanel = new Panel();
            ContentPanel.Dock = DockStyle.Fill;
            header.Dock = DockStyle.Top;
            header.Font = new Font(header.Font, FontStyle.Bold);
            Controls.Add(ContentPanel);
            Controls.Add(header);
        }

        public Panel ContentPanel { get; private set; }

        public override string Text
        {
            get { return header.Text; }
            set { header.Text = value; }
        }
    }

    /// <summary>
    /// A button as an element of a layout panel: its DisplayRectangle is where it stands in the panel.
    /// </summary>
    public class RadButtonElement : Button
    {
        public new Rectangle DisplayRectangle
        {
            get { return Bounds; }
        }
    }

    /// <summary>
    /// A scrolling panel; Scroll tells that its content was scrolled.
    /// </summary>
    public class RadScrollViewer : Panel
    {
        public RadScrollViewer()
        {
            AutoScroll = true;
        }

        public new event EventHandler<ScrollPanelEventArgs> Scroll;

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            if (Scroll != null)
            {
                Scroll(this, new ScrollPanelEventArgs());
            }
        }
    }

    public class ScrollPanelEventArgs : EventArgs
    {
    }
}

namespace Telerik.WinControls.Layouts
{
    /// <summary>
    /// Stacks its children from the top down, growing with them; PositionOffset is how far it is
    /// moved in its scroll viewer.
    /// </summary>
    public class StackLayoutPanel : FlowLayoutPanel
    {
        public StackLayoutPanel()
        {
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            AutoSize = true;
        }

        public ControlCollection Children
        {
            get { return Controls; }
        }

        public SizeF PositionOffset
        {
            get { return new SizeF(Location.X, Location.Y); }
        }
    }
}
