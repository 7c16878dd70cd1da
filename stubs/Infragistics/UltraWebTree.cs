// Stand-in for the Infragistics web tree (UltraWebNavigator), which cannot be had here: only the members that the
// web app's Document Summary page calls, written from that page. It renders its nodes as nested divs (image, link
// into the node's target frame, the DataKey in the attribute data-key), keeps them in the view state, and loads on
// demand: expanding a node without children posts back and raises DemandLoad for it; a node with children opens
// and closes in the browser.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.UltraWebNavigator
{
    [Serializable]
    public class Node
    {
        private readonly Nodes nodes = new Nodes();
        private readonly NodeStyles styles = new NodeStyles();
        internal bool expanded;

        public Node()
        {
            Enabled = true;
        }

        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string ImageUrl { get; set; }
        public string SelectedImageUrl { get; set; }
        public string TargetUrl { get; set; }
        public string TargetFrame { get; set; }
        public string DataPath { get; set; }
        public object DataKey { get; set; }
        public bool ShowExpand { get; set; }
        public bool Enabled { get; set; }

        public Nodes Nodes
        {
            get { return nodes; }
        }

        public NodeStyles Styles
        {
            get { return styles; }
        }
    }

    [Serializable]
    public class Nodes : List<Node>
    {
    }

    [Serializable]
    public class NodeStyles
    {
        private readonly BorderDetails borderDetails = new BorderDetails();

        public BorderDetails BorderDetails
        {
            get { return borderDetails; }
        }
    }

    /// <summary>
    /// The node's left border.
    /// </summary>
    [Serializable]
    public class BorderDetails
    {
        public Color ColorLeft { get; set; }
        public BorderStyle StyleLeft { get; set; }
        public Unit WidthLeft { get; set; }
    }

    public class WebTreeNodeEventArgs : EventArgs
    {
        private readonly Node node;

        public WebTreeNodeEventArgs(Node node)
        {
            this.node = node;
        }

        public Node Node
        {
            get { return node; }
        }
    }

    public delegate void DemandLoadEventHandler(object sender, WebTreeNodeEventArgs e);

    public class UltraWebTree : WebControl, IPostBackEventHandler
    {
        // igtree_toggle opens or closes a node's children, igtree_select marks the node clicked and shows its selected image.
        private const string Script = @"
function igtree_toggle(id) {
    var children = document.getElementById(id + '_c');
    var open = children.style.display == 'none';
    children.style.display = open ? '' : 'none';
    document.getElementById(id + '_x').innerHTML = open ? '-' : '+';
}
function igtree_select(link) {
    var selected = document.querySelectorAll('.igtSelected');
    for (var i = 0; i < selected.length; i++) {
        selected[i].className = '';
        igtree_image(selected[i], 'data-image');
    }
    link.className = 'igtSelected';
    igtree_image(link, 'data-selected-image');
}
function igtree_image(link, url) {
    var image = link.previousSibling;
    if (image.tagName == 'IMG') image.src = image.getAttribute(url);
}";
        private readonly Nodes nodes = new Nodes();

        public event DemandLoadEventHandler DemandLoad;

        public Nodes Nodes
        {
            get { return nodes; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// The argument is the path of the node expanded: its index on each level, joined by "_".
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            Node node = null;
            Nodes level = nodes;
            foreach (string index in eventArgument.Split('_'))
            {
                node = level[int.Parse(index)];
                level = node.Nodes;
            }
            node.expanded = true;
            if (node.Nodes.Count == 0 && DemandLoad != null)
            {
                DemandLoad(this, new WebTreeNodeEventArgs(node));
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.RegisterClientScriptBlock(typeof(UltraWebTree), "igtree", Script, true);
            Page.ClientScript.GetPostBackEventReference(this, string.Empty);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderNodes(writer, nodes, string.Empty);
        }

        private void RenderNodes(HtmlTextWriter writer, Nodes level, string parentPath)
        {
            for (int i = 0; i < level.Count; i++)
            {
                Node node = level[i];
                string path = parentPath + i;
                string id = ClientID + "_" + path;
                BorderDetails border = node.Styles.BorderDetails;
                writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
                writer.AddAttribute("data-key", Convert.ToString(node.DataKey));
                writer.AddStyleAttribute(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                if (border.StyleLeft != BorderStyle.NotSet)
                {
                    writer.AddStyleAttribute("border-left", border.WidthLeft + " " + border.StyleLeft.ToString().ToLower() + " " + ColorTranslator.ToHtml(border.ColorLeft));
                }
                if (parentPath.Length > 0)
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "16px");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                // the expander: a postback that loads the children, or opening and closing the loaded ones
                if (node.Enabled && (node.ShowExpand || node.Nodes.Count > 0))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Id, id + "_x");
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, node.Nodes.Count == 0
                        ? Page.ClientScript.GetPostBackClientHyperlink(this, path) : "javascript:igtree_toggle('" + id + "')");
                    writer.AddStyleAttribute("text-decoration", "none");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.Write(node.expanded && node.Nodes.Count > 0 ? "-" : "+");
                }
                else
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.Write("&nbsp;");
                }
                writer.RenderEndTag();
                writer.Write(" ");

                if (!string.IsNullOrEmpty(node.ImageUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, node.ImageUrl);
                    writer.AddAttribute("data-image", node.ImageUrl);
                    writer.AddAttribute("data-selected-image", string.IsNullOrEmpty(node.SelectedImageUrl) ? node.ImageUrl : node.SelectedImageUrl);
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
                    writer.RenderBeginTag(HtmlTextWriterTag.Img);
                    writer.RenderEndTag();
                }
                if (!string.IsNullOrEmpty(node.ToolTip))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Title, node.ToolTip);
                }
                if (node.Enabled && !string.IsNullOrEmpty(node.TargetUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, node.TargetUrl);
                    if (!string.IsNullOrEmpty(node.TargetFrame))
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Target, node.TargetFrame);
                    }
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "igtree_select(this)");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }
                else
                {
                    if (!node.Enabled)
                    {
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "gray");
                    }
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                }
                writer.WriteEncodedText(node.Text ?? string.Empty);
                writer.RenderEndTag();

                if (node.Nodes.Count > 0)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Id, id + "_c");
                    if (!node.expanded)
                    {
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                    }
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    RenderNodes(writer, node.Nodes, path + "_");
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), nodes);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair state = (Pair)savedState;
            base.LoadViewState(state.First);
            nodes.Clear();
            nodes.AddRange((Nodes)state.Second);
        }
    }
}
