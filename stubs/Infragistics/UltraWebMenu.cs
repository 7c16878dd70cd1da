// Stand-in for the Infragistics web menu (UltraWebNavigator, see UltraWebTree.cs): only the members that the web app's
// Document Summary page calls. It renders a hidden popup (a div placed absolutely), one line per item with its image
// (the hover image under the mouse) and text, the item's Tag in the attribute data-tag; the page's script shows the
// popup and acts on the item clicked. The items are kept in the view state.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.UltraWebNavigator
{
    [Serializable]
    public class Item
    {
        public string Text { get; set; }
        public object Tag { get; set; }
        public string ImageUrl { get; set; }
        public string HoverImageUrl { get; set; }
    }

    [Serializable]
    public class Items : List<Item>
    {
    }

    public class UltraWebMenu : WebControl
    {
        private readonly Items items = new Items();

        public Items Items
        {
            get { return items; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "absolute");
            writer.AddStyleAttribute(HtmlTextWriterStyle.ZIndex, "100");
            writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "white");
            writer.AddStyleAttribute("border", "1px solid gray");
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (Item item in items)
            {
                writer.AddAttribute("data-tag", Convert.ToString(item.Tag));
                writer.AddStyleAttribute(HtmlTextWriterStyle.Cursor, "pointer");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Padding, "2px 8px 2px 4px");
                if (!string.IsNullOrEmpty(item.ImageUrl) && !string.IsNullOrEmpty(item.HoverImageUrl))
                {
                    writer.AddAttribute("onmouseover", "this.firstChild.src = '" + item.HoverImageUrl + "'");
                    writer.AddAttribute("onmouseout", "this.firstChild.src = '" + item.ImageUrl + "'");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                if (!string.IsNullOrEmpty(item.ImageUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, item.ImageUrl);
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
                    writer.RenderBeginTag(HtmlTextWriterTag.Img);
                    writer.RenderEndTag();
                }
                writer.Write(" ");
                writer.WriteEncodedText(item.Text ?? string.Empty);
                writer.RenderEndTag();
            }
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), items);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair state = (Pair)savedState;
            base.LoadViewState(state.First);
            items.Clear();
            items.AddRange((Items)state.Second);
        }
    }
}
