/*
 * Drives the configuration tool's dialogs end to end on a loaded tool. LoadedTool, shared by every
 * test of DialogTests, writes three business units and a set of settings into a CrmStandIn,
 * creates the main window and loads the SettingsController. Each test calls one of MainForm's
 * private handlers by reflection and lets Answer fill in and confirm the modal dialog it opens.
 * Saved then checks what the save wrote and reads it back. Because the fixture is shared, a test's
 * saved changes stay for the tests after it; WithEntity adds a metadata entity only for one job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.Titan.Settings;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.Forms;
using Microsoft.Xrm.Sdk.Metadata;
using Tests;
using Xunit;
using Crypto = ALVORIA.Plugins.NoSandbox.Common.LicenseCryptography;

namespace DocumentsCorePackServerConfig.Tests
{
    /// <summary>
    /// The tool loaded from a CRM stand-in that holds some settings and three business units, with
    /// its main window (not shown), whose handlers open the dialogs.
    /// </summary>
    public class LoadedTool : IDisposable
    {
        /// <summary>
        /// These are the two enabled business units whose folders the tests edit; their GUIDs also
        /// name settings through FxBuFolder.
        /// </summary>
        public const string Headquarters = "11111111-0000-4000-8000-00000000000a", Sales = "22222222-0000-4000-8000-00000000000b";
        public readonly CrmStandIn Crm = new CrmStandIn();
        public readonly MainForm Main;

        public LoadedTool()
        {
            // AppContext is reset here and again in Dispose, so no earlier state leaks in and none
            // leaks out.
            AppContext.Reset();
            Directory.CreateDirectory(Path.Combine(Crm.DataFolder, "dcp"));
            // The third unit is disabled; the business-unit dialog lists only the two enabled
            // ones.
            File.WriteAllText(Path.Combine(Crm.DataFolder, "dcp", "businessunit.xml"), "<businessunit>"
                + "<record id='" + Headquarters + "'><name>Headquarters</name><isdisabled type='Boolean'>false</isdisabled></record>"
                + "<record id='" + Sales + "'><name>Sales</name><isdisabled type='Boolean'>false</isdisabled></record>"
                + "<record id='33333333-0000-4000-8000-00000000000c'><name>Closed</name><isdisabled type='Boolean'>true</isdisabled></record></businessunit>");
            SettingsEntity settings = LoadedSettings.Organization(Crm);
            foreach (string pair in new[] { "UseFXforDocuments=true", "FxDocumentsDefaultFolder=/srv/documents/", "FXSeparateByBu=true",
                FxBuFolder(Headquarters) + "=/srv/hq", "FxFolderaccount=/srv/accounts", "FxFoldercontact=/srv/contacts",
                "subfolderaccount=Offers;Orders", "subfoldercontact=Letters", "UseSPSforDocuments=true", "SPSSaveMethod=CrmIntegrated", "SPSSitesRelationcontact=Company Name" })
            {
                // Each pair is split at '=' into key and value; only the first two pieces are
                // used, so a value containing '=' would be cut short.
                settings.SetValue(pair.Split('=')[0], pair.Split('=')[1]);
            }
            // as Program.Main does; the window follows the events of a controller that is then
            // dropped, as the tests read the outcome themselves
            WindowsFormsSynchronizationContext.AutoInstall = false;
            Main = new MainForm();
            SettingsController.Reset();
            // Load reads the settings just written, including the Headquarters folder stored under
            // its FxBuFolder key.
            SettingsController.Instance.Load();
            // the save needs an entity for the File Explorer
            SettingsController.Instance.FileExplorerDocumentsEntities.Add("account");
        }

        public static string FxBuFolder(string id)
        {
            // The N format drops the hyphens and ToUpper raises the letters. Example: Headquarters
            // gives "FxBuFolder1111111100004000800000000000000A".
            return "FxBuFolder" + new Guid(id).ToString("N").ToUpper();
        }

        public void Dispose()
        {
            AppContext.Reset();
            Crm.Dispose();
        }
    }

    /// <summary>
    /// Each job as the user does it: the main window's handler opens the dialog, the dialog is
    /// answered and confirmed, the settings are saved and their stored values read back.
    /// </summary>
    public class DialogTests : IClassFixture<LoadedTool>
    {
        readonly LoadedTool tool;

        public DialogTests(LoadedTool tool)
        {
            this.tool = tool;
        }

        /// <summary>
        /// Runs open; the dialog it shows is answered, then its button of that text is pressed.
        /// Any other window that opens, or one left after a minute, is closed as a failure.
        /// </summary>
        internal static void Answer(Action open, Action<Form> answer, string button = "OK")
        {
            // Forms already open before the call are never answered, so a nested Answer leaves its
            // parent dialog alone.
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            DateTime deadline = DateTime.Now.AddMinutes(1);
            Form answered = null;
            Exception error = null;
            bool busy = false;
            // A Windows Forms timer ticks on the UI thread, so its ticks run inside the modal loop
            // that open starts and end with it.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // Takes the newest visible form that was neither open before nor already answered.
                // A dialog left open after its answer, such as one closed by Cancel, is therefore
                // not taken twice.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != answered && !before.Contains(f));
                // busy is set while answer runs. An answer that opens a nested dialog keeps
                // pumping messages, and these ticks must leave that dialog to the inner Answer
                // until the deadline.
                if (dialog == null || busy && DateTime.Now < deadline) return;
                if (answered != null || DateTime.Now > deadline)
                {
                    // A second new window, or any window still open after the deadline, is closed;
                    // only the first error is kept.
                    error = error ?? new InvalidOperationException("Unexpected window: " + dialog.Text);
                    dialog.Close();
                    return;
                }
                busy = true;
                answered = dialog;
                try
                {
                    answer(dialog);
                    // The first button with matching Text is pressed; if there is none, First
                    // throws and the catch records it.
                    dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
                }
                catch (Exception e)
                {
                    error = e;
                    // Closing the dialog ends its modal loop, so open returns and the error can be
                    // thrown.
                    dialog.Close();
                }
                busy = false;
            };
            timer.Start();
            // open blocks until the dialog closes. If a form is shown without a modal loop, open
            // returns before any tick and answered stays null.
            open();
            timer.Dispose();
            // The recorded error becomes the inner exception.
            if (error != null || answered == null) throw new InvalidOperationException("The dialog failed", error);
        }

        void Answer(string handler, Action<Form> answer, string button = "OK")
        {
            // The handler is looked up among MainForm's non-public instance methods; handlers with
            // parameters get two nulls, one for sender and one for e.
            MethodInfo method = typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            Answer(() => method.Invoke(tool.Main, method.GetParameters().Length == 0 ? null : new object[2]), answer, button);
        }

        static DataGridView Grid(Form dialog)
        {
            return dialog.Controls.OfType<DataGridView>().Single();
        }

        /// <summary>
        /// The grid row that shows or holds the text (display or logical name).
        /// </summary>
        static DataGridViewRow Row(Form dialog, string text)
        {
            // text.Equals(c.Value) compares against each cell's value, so empty cells never match,
            // and the first matching row wins.
            return Grid(dialog).Rows.Cast<DataGridViewRow>().First(r => r.Cells.Cast<DataGridViewCell>().Any(c => text.Equals(c.Value)));
        }

        static void Click(DataGridViewRow row, int column)
        {
            // The grid's OnCellClick is called through SharePointTests.Call with this column and
            // row index, as a click on the cell would raise it.
            SharePointTests.Call(row.DataGridView, "OnCellClick", new DataGridViewCellEventArgs(column, row.Index));
        }

        /// <summary>
        /// Runs the job with a customizable entity without attributes in the metadata, whose display name has that
        /// label in the user's language (null: none).
        /// </summary>
        internal static void WithEntity(string label, Action job)
        {
            EntityMetadata entity = new EntityMetadata { LogicalName = "new_plain", DisplayName = new Microsoft.Xrm.Sdk.Label() };
            // 1033 is the LCID of US English; without a label, the DisplayName stays an empty
            // Label.
            if (label != null) entity.DisplayName.UserLocalizedLabel = new Microsoft.Xrm.Sdk.LocalizedLabel(label, 1033);
            // The Attributes setter is not public, so reflection gives the entity an empty
            // attribute array.
            typeof(EntityMetadata).GetProperty("Attributes").GetSetMethod(true).Invoke(entity, new object[] { new AttributeMetadata[0] });
            List<EntityMetadata>[] lists = { AppContext.Instance.CrmMetadata.Entities, AppContext.Instance.CrmMetadata.CustomizeableEntities };
            // The entity goes into both the full list and the customizable list; the finally block
            // removes it from both even when the job throws.
            foreach (List<EntityMetadata> list in lists) list.Add(entity);
            try
            {
                job();
            }
            finally
            {
                foreach (List<EntityMetadata> list in lists) list.Remove(entity);
            }
        }

        static void Choose<T>(Form dialog, string text) where T : ListControl
        {
            T list = dialog.Controls.OfType<T>().Single();
            // Setting Text selects the item with that text; SelectedIndex -1 means no such item
            // was offered.
            list.Text = text;
            Assert.NotEqual(-1, list.SelectedIndex);
        }

        static void Type(Form dialog, params string[] texts)
        {
            TextBox[] boxes = dialog.Controls.OfType<TextBox>().ToArray();
            // Boxes are filled in the order of the dialog's Controls; more texts than boxes throw.
            for (int i = 0; i < texts.Length; i++) boxes[i].Text = texts[i];
        }

        /// <summary>
        /// Saves and reads the keys back from CRM (null where one is not set).
        /// </summary>
        internal static string[] Saved(params string[] keys)
        {
            string error = null;
            // The failure handler is attached only for this save, so a message from
            // SettingsNotSaved fails the test through Assert.Null.
            EventHandler<Controller.ErrorEventArgs> failed = delegate (object sender, Controller.ErrorEventArgs e) { error = e.Message; };
            SettingsController.Instance.SettingsNotSaved += failed;
            SettingsController.Instance.Save();
            SettingsController.Instance.SettingsNotSaved -= failed;
            Assert.Null(error);
            // Refresh makes the Dalc re-read the stored settings, so the values are the stored
            // ones and not what the controller holds.
            AppContext.Instance.Dalc.Refresh();
            return keys.Select(key => AppContext.Instance.Dalc.GetValue(key)).ToArray();
        }

        [Fact]
        public void AdditionalEntitiesAreTheTickedOnes()
        {
            // Ticking opportunity appends it after pricelevel and territory in the comma-separated
            // value.
            Answer("OnSelectAdditionalEntitiesClick", d => Row(d, "opportunity").Cells["clmSelect"].Value = true);
            Assert.Equal(new[] { "pricelevel,territory,opportunity" }, Saved("AdditionalEntities"));
        }

        [Fact]
        public void FileExplorerEntitiesGetTheirNavigationLink()
        {
            Answer("OnSelectFileExplorerEntitiesClick", d => Row(d, "contact").Cells["clmSelect"].Value = true);
            // Reset and Load then rebuild the controller from the stored settings, so the list
            // shows what was saved: the fixture's account plus the ticked contact.
            Saved();
            SettingsController.Reset();
            SettingsController.Instance.Load();
            Assert.Equal(new[] { "account", "contact" }, SettingsController.Instance.FileExplorerDocumentsEntities.OrderBy(e => e));
        }

        [Fact]
        public void NewFolderPerRecordHasThreeStates()
        {
            Answer("OnSelectNewFolderForEntitiesClick", d =>
            {
                // the space key, as a user ticks a cell: default, unticked, ticked
                foreach (string entity in new[] { "account", "account", "contact" })
                {
                    DataGridViewCell cell = Row(d, entity).Cells["clmSelect"];
                    // The cell must be current for the key to reach it; EndEdit commits each
                    // press.
                    Grid(d).CurrentCell = cell;
                    SharePointTests.Call(cell, "OnKeyUp", new KeyEventArgs(Keys.Space), cell.RowIndex);
                    Grid(d).EndEdit();
                }
            });
            // Account is pressed twice (default, then unticked, then ticked: "true") and contact
            // once ("false"). Opportunity is never pressed, so its key stays unset.
            Assert.Equal(new[] { "true", "false", null }, Saved("SPSnewFolderForEachRowaccount", "SPSnewFolderForEachRowcontact", "SPSnewFolderForEachRowopportunity"));
        }

        [Fact]
        public void AnEntityFolderSetBackToDefaultIsDeleted()
        {
            // Column 3 of the Contact row sets its folder back to default, so FxFoldercontact is
            // deleted while FxFolderaccount keeps /srv/accounts.
            Answer("OnSelectFxEntitySpecificFoldersClick", d => Click(Row(d, "Contact"), 3));
            Assert.Equal(new[] { "/srv/accounts", null }, Saved("FxFolderaccount", "FxFoldercontact"));
        }

        [Fact]
        public void BusinessUnitFoldersAreKeptByTheirId()
        {
            Answer("EditBusinessUnitFolders", d =>
            {
                // Only the two enabled units are listed; the disabled one is left out.
                Assert.Equal(2, Grid(d).Rows.Count);
                // a click on the header of the folder buttons
                SharePointTests.Call(d, "DwEntityList_CellClick", Grid(d), new DataGridViewCellEventArgs(1, -1));
                Row(d, "Headquarters").Cells["clmSelectedFolder"].Value = "/srv/head";
                Row(d, "Sales").Cells["clmSelectedFolder"].Value = "/srv/sales";
            });
            // The keys come from the units' ids, not from their names.
            Assert.Equal(new[] { "/srv/head", "/srv/sales" }, Saved(LoadedTool.FxBuFolder(LoadedTool.Headquarters), LoadedTool.FxBuFolder(LoadedTool.Sales)));
        }

        [Fact]
        public void SubfoldersAreSavedPerEntityAndCancelUndoes()
        {
            // press uses Single, so a dialog with two buttons of the same text fails the test.
            Action<Form, string> press = (d, button) => d.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            // an entity without a label in the user's language is not offered
            WithEntity(null, () => Answer("EditSubFolderSettings", d =>
            {
                Choose<ComboBox>(d, "Account");
                // The rename dialog is answered with Quotes, but the outer dialog then ends with
                // Cancel, so nothing from it is stored.
                Answer(() => press(d, "Rename"), f => Type(f, "Quotes"));
            }, "Cancel"));
            Answer("EditSubFolderSettings", d =>
            {
                Choose<ComboBox>(d, "Account");
                // Invoices is appended to the stored Offers;Orders.
                Answer(() => press(d, "Add"), f => Type(f, "Invoices"));
                Choose<ComboBox>(d, "Contact");
                // Removing Contact's subfolder, Letters, leaves it with none, so its key is
                // deleted.
                press(d, "Remove");
            });
            Assert.Equal(new[] { "Offers;Orders;Invoices", null }, Saved("subfolderaccount", "subfoldercontact"));
        }

        [Fact]
        public void FolderDisplayAttributesArePickedOrSetBack()
        {
            // an entity without string attributes offers none to take
            WithEntity("Plain", () => Answer("OnSelectDisplayAttributeClick", d =>
            {
                // Column 2 opens the attribute choice; Account Number is stored by its logical
                // name, accountnumber.
                Answer(() => Click(Row(d, "Account"), 2), a => Choose<ComboBox>(a, "Account Number"));
                // The Plain entity has no attributes, so the dialog's OK stays disabled and Cancel
                // has to end it.
                Answer(() => Click(Row(d, "Plain"), 2), a => Assert.False(a.Controls.OfType<Button>().Single(b => b.Text == "OK").Enabled), "Cancel");
                // Column 3 sets the contact's display attribute back to default, so its key is
                // deleted.
                Click(Row(d, "Contact"), 3);
            }));
            Assert.Equal(new[] { "accountnumber", null }, Saved("FolderDisplayAttributeaccount", "FolderDisplayAttributecontact"));
        }

        [Fact]
        public void AnEntitySiteIsConfigured()
        {
            // The four boxes take the site URL, the template, the template's internal name and the
            // document library, in that order.
            WithEntity(null, () => Answer("EditEntitySpecificSites", d => Answer(() => Click(Row(d, "Account"), 1), s => Type(s, "accounts", "Team Site", "STS#0", "Documents"))));
            Assert.Equal(new[] { "accounts", "Team Site", "STS#0", "Documents" }, Saved("SPSSitesEntitySpecificSiteUrlaccount",
                "SPSSitesEntitySpecificTemplateaccount", "SPSSitesEntitySpecificTemplateInternalNameaccount", "SPSSitesEntitySpecificDocLibNameaccount"));
        }

        [Fact]
        public void AChangedSiteRelationshipReplacesTheOld()
        {
            WithEntity(null, () => Answer("EditEntityRelationships", d =>
            {
                // A header click (row -1) comes first, and the dialog must stay usable after it.
                SharePointTests.Call(d, "DwEntityList_CellClick", Grid(d), new DataGridViewCellEventArgs(1, -1));
                // Owner replaces the Company Name stored by the fixture.
                Answer(() => Click(Row(d, "Contact"), 1), v => Choose<ListBox>(v, "Owner"));
            }));
            Assert.Equal(new[] { "Owner" }, Saved("SPSSitesRelationcontact"));
        }

        [Fact]
        public void AnEntitySiteNameIsAnAttribute()
        {
            // Account Name is stored by its logical name, name.
            Answer("EditEntitySiteNames", d => Answer(() => Click(Row(d, "Account"), 2), a => Choose<ComboBox>(a, "Account Name")));
            Assert.Equal(new[] { "name" }, Saved("SPSSitesEntitySiteNameaccount"));
        }

        [Fact]
        public void TheFolderChoiceEndsWithEitherButton()
        {
            using (ChooseFolderForm form = new ChooseFolderForm())
            {
                // The form is shown without a modal loop, so both buttons can be pressed in turn
                // on the same form, with DialogResult read after each.
                form.Show();
                Assert.Equal(new[] { DialogResult.OK, DialogResult.Cancel }, new[] { "Select", "Cancel" }.Select(text =>
                {
                    form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
                    return form.DialogResult;
                }).ToArray());
            }
        }

        [Fact]
        public void CredentialsAreTakenAndStoredEncrypted()
        {
            SettingsController.Instance.UsePlugin = true;
            // Each credentials dialog takes the user, the password and the domain in its first
            // three boxes.
            Answer("ShowPluginCredentialsDialog", f => Type(f, "crmplugin", "Plug1n", "CONTOSO"));
            Answer("OnSpsUserLinkClicked", f => Type(f, "spservice", "Sp42", "CONTOSO"));
            Answer("ShowDirectorySecurityDialog", f => Type(f, "fsadmin", "Fs42", "CONTOSO"));
            // The directory security values are checked on the controller; only the SPS and plugin
            // values are read back from the store.
            Assert.Equal(new[] { "fsadmin", "Fs42", "CONTOSO" }, new[] { SettingsController.Instance.DirectorySecurityUser, SettingsController.Instance.DirectorySecurityPassword, SettingsController.Instance.DirectorySecurityDomain });
            string[] saved = Saved("SPSUser", "SPSPassword", "PluginUser", "PluginPassword");
            // The stored passwords are encrypted, SPSPassword with AppContext.Password and
            // PluginPassword with a fixed text key; decrypting them must give back what was typed.
            Assert.Equal(new[] { "spservice", "Sp42", "crmplugin", "Plug1n" }, new[] { saved[0], Crypto.Decrypt(saved[1], AppContext.Password),
                saved[2], Crypto.Decrypt(saved[3], "ALVORIA.Plugins.NoSandbox.Common") });
        }
    }
}
