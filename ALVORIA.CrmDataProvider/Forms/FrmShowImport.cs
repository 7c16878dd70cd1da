/*
 * Shows what CRM reported on a solution's import in a read-only, scrolling text box that fills a
 * modal window; the static ShowDialog builds that window, shows it and disposes it once it closes.
 */
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.Crm5.Solutions;

namespace ALVORIA.CrmDataProvider.Forms
{
    /// <summary>
    /// Shows what CRM reported on a solution's import (its import job's data).
    /// </summary>
    public class FrmShowImport : Form
    {
        private FrmShowImport(MsCrmExportedSolution inSolution)
        {
            Text = "Solution import";
            Width = 700;
            Height = 500;
            TextBox details = new TextBox();
            details.Multiline = true;
            details.ReadOnly = true;
            details.ScrollBars = ScrollBars.Both;
            details.Dock = DockStyle.Fill;
            // Where the solution carries no import details, this fixed sentence is shown instead
            // of an empty box.
            details.Text = inSolution.ImportDetails ?? "CRM reported nothing on the import.";
            Controls.Add(details);
        }

        public static void ShowDialog(MsCrmExportedSolution inSolution)
        {
            using (FrmShowImport form = new FrmShowImport(inSolution))
            {
                form.ShowDialog();
            }
        }
    }
}
