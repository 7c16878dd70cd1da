using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ALVORIA.ConfigurationManagement
{
    /// <summary>
    /// A banner at the top of a form: a title, a text, an optional image, a link that opens its
    /// address and a close button. Set either through the properties or through the Set* methods.
    /// </summary>
    public class InfoListItem : UserControl
    {
        private readonly PictureBox picture = new PictureBox();
        private readonly Label header = new Label();
        private readonly Label description = new Label();
        private readonly LinkLabel link = new LinkLabel();
        private readonly Button close = new Button();

        public InfoListItem()
        {
            picture.Dock = DockStyle.Left;
            picture.Width = 40;
            picture.SizeMode = PictureBoxSizeMode.CenterImage;
            picture.Visible = false;
            close.Dock = DockStyle.Right;
            close.Width = 24;
            close.Text = "x";
            close.Visible = false;
            close.Click += delegate { Visible = false; };
            header.Dock = DockStyle.Top;
            header.Font = new Font(Font, FontStyle.Bold);
            header.Height = 18;
            link.Dock = DockStyle.Bottom;
            link.Height = 18;
            link.Visible = false;
            link.LinkClicked += delegate { if (!string.IsNullOrEmpty(LinkUrl)) Process.Start(LinkUrl); };
            description.Dock = DockStyle.Fill;
            Controls.Add(description);
            Controls.Add(link);
            Controls.Add(header);
            Controls.Add(close);
            Controls.Add(picture);
        }

        public string Title { get { return header.Text; } set { header.Text = value; } }

        public string InfoText { get { return description.Text; } set { description.Text = value; } }

        public string LinkText { get { return link.Text; } set { link.Text = value; } }

        public string LinkUrl { get; set; }

        public bool ShowLink { get { return link.Visible; } set { link.Visible = value; } }

        public bool ShowCloseButton { get { return close.Visible; } set { close.Visible = value; } }

        public Image Image { get { return picture.Image; } set { picture.Image = value; picture.Visible = value != null; } }

        /// <summary>
        /// A warning shows on a light yellow ground.
        /// </summary>
        public bool IsWarning
        {
            get { return BackColor == Color.LightYellow; }
            set { BackColor = value ? Color.LightYellow : Color.White; }
        }

        public void SetHeader(string text) { Title = text; }

        public void SetShowHeader(bool show) { header.Visible = show; }

        public void SetDescription(string text) { InfoText = text; }

        public void SetLinkText(string text) { LinkText = text; }

        public void SetLinkTarget(string target) { LinkUrl = target; }

        public void SetShowLink(bool show) { ShowLink = show; }

        public void SetShowImage(bool show) { picture.Visible = show; }

        public void SetIsSelected(bool selected) { BorderStyle = selected ? BorderStyle.FixedSingle : BorderStyle.None; }

        public void SetItemData(object data) { Tag = data; }
    }
}
