namespace DocumentsCorePackServer.DocumentSummary
{
    public partial class DocumentSummary
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Infragistics.WebUI.UltraWebNavigator.UltraWebMenu uwmRightClickMenu;
        protected global::System.Web.UI.WebControls.CheckBox cbxShowEmpty;
        protected global::System.Web.UI.WebControls.ImageButton ibtnRefresh;
        protected global::System.Web.UI.WebControls.Label lbDocsOf;
        protected global::System.Web.UI.WebControls.Label lbName;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl treeDiv;
        protected global::Infragistics.WebUI.UltraWebNavigator.UltraWebTree relationsTree;
    }
}
