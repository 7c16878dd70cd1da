/*
 * Builds a small modal connection dialog in code. ShowConnectionDialog lays out two captioned text
 * fields through ConnectionDialogField, adds OK and Cancel buttons, waits for the user, and writes
 * the entered server and organization back into a parameters object. The default organization
 * depends on the server: it comes from appSettings only when the given parameters name no server.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.Helper;

namespace ALVORIA.CrmDataProvider
{
    public partial class ManagedConnection
    {
        /// <summary>
        /// Asks for the CRM server and the organization in a modal dialog, showing the parameters
        /// given (where they name no server, the program's appSettings CrmServerUrl and
        /// OrganisationName). OK gives these parameters with the server and organization entered;
        /// Cancel throws OperationCanceledException. The flags change nothing here.
        /// </summary>
        public InitParameters ShowConnectionDialog(bool inFlag, InitParameters inParameters, bool inOtherFlag, bool inThirdFlag)
        {
            InitParameters parameters = inParameters ?? new InitParameters();
            using (Form dialog = new Form())
            {
                dialog.Text = "Connect to CRM";
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.ClientSize = new Size(420, 110);
                TextBox server = ConnectionDialogField(dialog, 10, "CRM server", "CrmServerUrl",
                    parameters.CrmServerUrl ?? ConfigurationManager.AppSettings["CrmServerUrl"]);
                // The test is on CrmServerUrl, not OrganisationName, so parameters that name a
                // server but no organization show an empty organization field rather than the
                // configured one.
                TextBox organisation = ConnectionDialogField(dialog, 40, "Organisation", "OrganisationName",
                    parameters.CrmServerUrl == null ? ConfigurationManager.AppSettings["OrganisationName"] : parameters.OrganisationName);
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Location = new Point(250, 75);
                Button cancel = new Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.Location = new Point(335, 75);
                dialog.Controls.Add(ok);
                dialog.Controls.Add(cancel);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                // Closing the window from its title bar also returns Cancel, so that throws too,
                // and the parameters are left unchanged.
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    throw new OperationCanceledException("No CRM connection chosen");
                }
                // When parameters were passed in, that same object is changed and returned, and
                // its friendly name is overwritten with the organization text as well.
                parameters.CrmServerUrl = server.Text;
                parameters.OrganisationName = organisation.Text;
                parameters.OrganisationFriendlyName = organisation.Text;
                return parameters;
            }
        }

        private static TextBox ConnectionDialogField(Form inDialog, int inTop, string inCaption, string inName, string inValue)
        {
            Label caption = new Label();
            caption.Text = inCaption;
            // The caption sits 3 pixels below its field's top so that it lines up with the text.
            // The field ends at 110+300=410, inside the 420-wide client area.
            caption.Location = new Point(10, inTop + 3);
            caption.Width = 100;
            TextBox field = new TextBox();
            field.Name = inName;
            field.Text = inValue;
            field.Location = new Point(110, inTop);
            field.Width = 300;
            inDialog.Controls.Add(caption);
            inDialog.Controls.Add(field);
            return field;
        }
    }
}
