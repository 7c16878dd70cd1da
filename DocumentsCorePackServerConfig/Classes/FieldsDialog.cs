/*
 * Provides fixed-size dialogs that stack labelled text boxes one row per AddField call and grow to
 * fit them, with a credential prompt built on top. Subclasses add their fields in the constructor
 * in display order and override IsComplete, which OK and Enter consult before closing; Cancel and
 * Escape close unchecked.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DocumentsCorePackServerConfig.Classes
{
    /// <summary>
    /// A small dialog of labelled text fields with OK and Cancel; OK closes it only when
    /// IsComplete says the fields are filled as needed.
    /// </summary>
    public class FieldsDialog : Form
    {
        private int fields;

        public FieldsDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 50);
            Button ok = new Button { Text = "OK", Location = new Point(220, 12), Anchor = AnchorStyles.Bottom };
            Button cancel = new Button { Text = "Cancel", Location = new Point(310, 12), Anchor = AnchorStyles.Bottom, DialogResult = DialogResult.Cancel };
            // OK has no DialogResult of its own, so OK and Enter close the dialog only when
            // IsComplete returns true; otherwise it stays open.
            ok.Click += delegate { if (IsComplete()) DialogResult = DialogResult.OK; };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        protected TextBox AddField(string caption)
        {
            // The post-increment puts the first three rows at y 12, 42 and 72; each label sits 3
            // pixels lower to line up with its box.
            int y = 12 + 30 * fields++;
            Controls.Add(new Label { Text = caption, Location = new Point(12, y + 3), AutoSize = true });
            TextBox field = new TextBox { Location = new Point(140, y), Width = 248 };
            Controls.Add(field);
            // The bottom-anchored buttons move down as the height grows: after three fields the
            // height is 142, so the buttons move from 12 to 104, below the last box at 72.
            ClientSize = new Size(400, y + 70);
            return field;
        }

        protected virtual bool IsComplete()
        {
            return true;
        }
    }

    /// <summary>
    /// Asks for a Windows account: user, password and domain, all three needed.
    /// </summary>
    public class CredentialForm : FieldsDialog
    {
        private readonly TextBox user;
        private readonly TextBox password;
        private readonly TextBox domain;

        public CredentialForm()
        {
            Text = "Specify User";
            user = AddField("User");
            password = AddField("Password");
            password.UseSystemPasswordChar = true;
            domain = AddField("Domain");
        }

        public CredentialForm(string user, string password, string domain) : this()
        {
            this.user.Text = user;
            this.password.Text = password;
            this.domain.Text = domain;
        }

        public string User { get { return user.Text; } }
        public string Password { get { return password.Text; } }
        public string Domain { get { return domain.Text; } }

        /// <summary>
        /// Only Length is checked, so spaces alone count as filled. On false the warning is shown
        /// and the dialog stays open.
        /// </summary>
        protected override bool IsComplete()
        {
            if (User.Length > 0 && Password.Length > 0 && Domain.Length > 0)
            {
                return true;
            }
            MessageBox.Show(this, "Please enter user, password and domain.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
    }
}
