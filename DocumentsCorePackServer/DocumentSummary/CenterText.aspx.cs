/*
 * Sets the message label, on every load, to the text that Controller's translation returns for key
 * "dsSelectRecord", passing the English prompt to select a record in the tree along with the key.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.Titan.Settings;

namespace DocumentsCorePackServer.DocumentSummary
{
    public class CenterText : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Label lbMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
            lbMessage.Text = Controller.Instance.Translation.f_translateString("dsSelectRecord", "Select a record in the tree to see the documents of the record");
        }
    }
}
