/*
 * A TreeView that marks Windows message 515 handled with a zero result and passes every other
 * message to the base handler.
 */
using System.Windows.Forms;

namespace DocumentsCorePackServerConfig.Classes
{
    public class DocumentSummaryTreeView : TreeView
    {
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 515)
            {
                m.Result = System.IntPtr.Zero;
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }
}
