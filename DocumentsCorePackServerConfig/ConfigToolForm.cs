/*
 * Runs a Windows Forms editor for navigation items, the fetch XML entries listed under each item,
 * and the settings entity tied to each item. Reads come from the model (IXmlConfigSource) and
 * edits are sent to the controller (IConfigStore). The model calls RefreshNavItemList back when
 * its items change. Selecting a navigation item reloads the checkbox, the fetch list and the
 * settings-entity combo box, and two flags keep those programmatic updates from triggering the
 * write-back handlers. The per-item "default fetch disabled" flag is stored separately through the
 * application configuration reader.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using DocumentsCorePackServerConfig.LineItemCount.XMLConfigurationTool;
using ALVORIA.CrmDataProvider;
using DocumentsCorePackServerConfig.Forms;
using AppContext = DocumentsCorePackServerConfig.AppContext;

public partial class ConfigToolForm : Form
{
    #region members

    /// <summary>
    /// Receives the edits made in this form: add, rename, delete, save, import and reset. After an
    /// edit the form relies on the model's change callback instead of rebuilding the navigation
    /// list itself.
    /// </summary>
    private IConfigStore m_Controller;
    /// <summary>
    /// Read side: supplies item names, fetch field names, settings, and the two XML documents that
    /// UseDefaultFetchChanged switches between.
    /// </summary>
    private IXmlConfigSource m_Model;

    /// <summary>
    /// Re-entrancy guard for lbNaviItem_SelectedIndexChanged. It is set while that handler runs and
    /// cleared in its finally block, so a nested selection change raised by the handler's own
    /// updates is ignored.
    /// </summary>
    private bool m_EventHandlingOngoing = false;
	/// <summary>
	/// Delegate handed to the model in the constructor, pointing at RefreshNavItemList.
	/// </summary>
	XMLItemsChanged onXmlItemsChanged;
    /// <summary>
    /// When true, the next cbSettingsEntities_SelectedIndexChanged is swallowed and the flag is
    /// reset. lbNaviItem_SelectedIndexChanged sets it before selecting the stored entity, so
    /// loading an item does not write that entity back.
    /// </summary>
    private bool m_DisableEvent;
    /// <summary>
    /// Set by the Close button once it has confirmed, so MainConfigForm_FormClosing does not ask a
    /// second time.
    /// </summary>
    private bool closeSilently = false;
        
	#region Properties

	#region ConfigForm related

	/// <summary>
	/// These properties expose the designer's controls. A setter only swaps the field; the control
	/// added to the form and the handlers InitializeComponent attached to it stay as they were.
	/// </summary>
	public System.Windows.Forms.ListBox FetchXmlListBox
	{
		get { return lbFetchXML; }
		set { lbFetchXML = value; }
	}

	public System.Windows.Forms.ListBox NavItemListBox
	{
		get { return lbNaviItem; }
		set { lbNaviItem = value; }
	}

	public System.Windows.Forms.ComboBox SettingsEntityComboBox
	{
		get { return cbSettingsEntities; }
		set { cbSettingsEntities = value; }
	}

	public System.Windows.Forms.TextBox SettingsEntityFetchXmlTextBox
	{
		get { return tbSettingsEntityFetchXML; }
		set { tbSettingsEntityFetchXML = value; }
	}

    public System.Windows.Forms.CheckBox UseDefaultFetchCheckBox
    {
        get { return cbUseDefaultFetch; }
        set { cbUseDefaultFetch = value; }
    }
	#endregion

	#endregion

	#endregion

    public ConfigToolForm(IConfigStore controller, IXmlConfigSource model)
    {

        m_Controller = controller;
        m_Model = model;

		onXmlItemsChanged = new XMLItemsChanged( RefreshNavItemList );
		// Registration with the model happens before InitializeComponent, while the combo box is
		// filled afterwards because InitializeComponent creates it.
		model.OnXMLItemsChanged(onXmlItemsChanged);

        InitializeComponent();

        setComboBoxSettingsEntities(model.GetConfigNames());
    }

    /// <summary>
    /// Index 0 is always an empty entry that means no settings entity, and the handlers rely on
    /// that position. Null or empty names are skipped, so input {"A", "", "B"} gives the items "",
    /// "A", "B".
    /// </summary>
    private void setComboBoxSettingsEntities(string[] settingsEntities)
    {            
        cbSettingsEntities.Items.Add("");
        foreach (string settingsEntity in settingsEntities)
        {
            if (!string.IsNullOrEmpty(settingsEntity))
            {
                cbSettingsEntities.Items.Add(settingsEntity);
            }
        }
    }
    
    /// <summary>
    /// Changing this raises lbNaviItem's SelectedIndexChanged, which reloads the checkbox, the
    /// fetch list and the combo box; -1 clears the selection.
    /// </summary>
    public int SelectedNavItemIndex
    {
        get { return lbNaviItem.SelectedIndex; }
        set { lbNaviItem.SelectedIndex = value; }
    }

    public int SelectedFetchXmlIndex
    {
        get { return lbFetchXML.SelectedIndex; }
        set { lbFetchXML.SelectedIndex = value; }
    }

	/// <summary>
	/// Rebuilds the navigation list from m_Model.AvailableNames. The rebuilt list has no selection,
	/// so the fetch list, checkbox and combo box keep showing the previous item until an item is
	/// selected again.
	/// </summary>
	public void RefreshNavItemList()
	{
		lbNaviItem.Items.Clear();
		
        foreach ( string naviItem in m_Model.AvailableNames )
		{
			lbNaviItem.Items.Add( naviItem );
		}
	}


    /// <summary>
    /// The name from the dialog goes to the controller only on OK. An XPathException raised while
    /// adding is reported as an invalid name, and any other error gets the generic message.
    /// </summary>
    private void btAddNaviItem_Click(object sender, EventArgs e)
    {
        try
        {
            NavItemDialog naviItemForm = new NavItemDialog();
            naviItemForm.Text = "Add Navigation Item";
            naviItemForm.ShowDialog();
            if (naviItemForm.DialogResult == DialogResult.OK)
            {
                m_Controller.AddNaviItem(naviItemForm.NaviItem);
            }
        }
        catch (Exception ex)
        {
            if (ex is System.Xml.XPath.XPathException)
            {
                MessageBox.Show("Invalid navigation name! Name must start with a character ([a-z][A-Z]) or an underscore (_) followed by a word character ([a-z][A-Z][0-9] or underscore), period (.) or hyphen (-)", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show("Error adding navigation item (Reason: " + ex.Message + ")", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// The selection check throws into the same catch, so "nothing selected" is shown through the
    /// common error box.
    /// </summary>
    private void btDeleteNaviItem_Click(object sender, EventArgs e)
    {
        try
        {
            if (lbNaviItem.SelectedIndex < 0)
            {
                throw new Exception("No navigation item selected. Deletion failed.");
            }

            m_Controller.DeleteNaviItem(lbNaviItem.SelectedItem.ToString());
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error deleting navigation item (Reason: " + ex.Message + ")", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// The dialog is prefilled with the current name, and the old and new names go to the
    /// controller only on OK. Errors are reported as in btAddNaviItem_Click.
    /// </summary>
    private void btRenameNaviItem_Click(object sender, EventArgs e)
    {
        try
        {
            if (lbNaviItem.SelectedIndex < 0)
            {
                throw new Exception("No nav-item selected. Renaming failed!");
            }

            NavItemDialog naviItemForm = new NavItemDialog();
            naviItemForm.NaviItem = lbNaviItem.SelectedItem.ToString();
            naviItemForm.ShowDialog();

            if (naviItemForm.DialogResult == DialogResult.OK)
            {
                m_Controller.RenameNaviItem(lbNaviItem.SelectedItem.ToString(), naviItemForm.NaviItem);
            }
        }
        catch (Exception ex)
        {
            if (ex is System.Xml.XPath.XPathException)
            {
                MessageBox.Show("Invalid navigation name! Name must start with a character ([a-z][A-Z]) or an underscore (_) followed by a word character ([a-z][A-Z][0-9] or underscore), period (.) or hyphen (-)", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show("Error renaming navigation item (Reason: " + ex.Message + ")", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
    /// <summary>
    /// Loads the editors for the selected item in a fixed order: the checkbox from the stored flag,
    /// then the fetch list, then the combo box and the default fetch text. Returning early after
    /// setting the guard is fine because the finally block clears it.
    /// </summary>
    private void lbNaviItem_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (m_EventHandlingOngoing)
                return;

            m_EventHandlingOngoing = true;

            if (lbNaviItem.SelectedIndex < 0)
                return;

            m_DisableEvent = false;
            // Reads the key "<item>DefaultFetchDisabled", with an empty string as the default;
            // item "Orders" reads "OrdersDefaultFetchDisabled". Convert.ToBoolean accepts
            // "True"/"False" in any case and throws FormatException otherwise, which lands in the
            // outer catch.
            var useFallbackFetch = AppContext.Instance.ConfigurationReader.GetValue(lbNaviItem.SelectedItem.ToString() + "DefaultFetchDisabled", "");
            // The CheckedChanged handler is detached while the checkbox is set from storage.
            // Otherwise UseDefaultFetchChanged would run, change the combo box and write the flag
            // back.
            cbUseDefaultFetch.CheckedChanged -= new System.EventHandler(this.UseDefaultFetchChanged);

            if (useFallbackFetch != string.Empty)
                cbUseDefaultFetch.Checked = Convert.ToBoolean(useFallbackFetch);
            else
                cbUseDefaultFetch.Checked = false;

            cbUseDefaultFetch.CheckedChanged += new System.EventHandler(this.UseDefaultFetchChanged);
            // Arms the one-shot skip for the combo-box event raised by the selection below.
            m_DisableEvent = true;
            lbFetchXML.Items.Clear();

            // Entries are placeholders named by position: three field names give "fetch1",
            // "fetch2" and "fetch3". List index 0 addresses the first fetch in the controller
            // calls.
            int fetchXmlCount = m_Model.GetFieldNames(lbNaviItem.SelectedItem.ToString()).Length;
            for (int i = 1; i <= fetchXmlCount; i++)
                lbFetchXML.Items.Add("fetch" + i.ToString());

            if (m_Model.HasItem(lbNaviItem.SelectedItem.ToString()))
            {
                cbSettingsEntities.SelectedItem = m_Model.ReadSetting(lbNaviItem.SelectedItem.ToString());

                // Any failure here, including a null SelectedItem, replaces the text with a hint
                // instead of opening the error dialog.
                try
                {
                    tbSettingsEntityFetchXML.Text = m_Controller.GetDefaultFetch(cbSettingsEntities.SelectedItem.ToString());
                }
                catch
                {
                    tbSettingsEntityFetchXML.Text = "Please have a look in the NavigationItems settings entry, maybe wrong settings entity name.";
                    
                }
                
            }
            else
            {
                // Items without a stored setting show the empty entry and no fetch text.
                cbSettingsEntities.SelectedIndex = 0;
                tbSettingsEntityFetchXML.Text = string.Empty;
            }

            // Cleared again because the combo event fires only when the selection actually
            // changes. If the flag stayed armed, it would swallow the user's next change.
            m_DisableEvent = false;
        }
        catch (Exception ex)
        {
                MessageBox.Show("Unspecified Program error occurred (" + ex.Message + ")", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            m_EventHandlingOngoing = false;
        }
    }

    /// <summary>
    /// Writes the chosen settings entity for the selected item: index 0 removes the mapping,
    /// otherwise the entity is added or replaced depending on HasItem. Without a usable navigation
    /// item the combo is reset to 0; that assignment may re-enter this handler, which sets 0 again
    /// without a further change.
    /// </summary>
    private void cbSettingsEntities_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (m_DisableEvent)
            {
                m_DisableEvent = false;
                return;
            }

            if (lbNaviItem.Items.Count < 1)
            {
                cbSettingsEntities.SelectedIndex = 0;
                return;
            }

            if (lbNaviItem.SelectedIndex < 0)
            {
                cbSettingsEntities.SelectedIndex = 0;
                return;
            }

            // Runs before the index check, so the default fetch is also requested for the empty
            // entry at index 0.
            tbSettingsEntityFetchXML.Text = m_Controller.GetDefaultFetch(cbSettingsEntities.SelectedItem.ToString());

            if (cbSettingsEntities.SelectedIndex == 0)
            {
                m_Controller.RemoveSettingsEntity(lbNaviItem.SelectedItem.ToString());
                return;
            }

            if (!m_Model.HasItem(lbNaviItem.SelectedItem.ToString()))
            {
                m_Controller.AddToSettingsEntity(lbNaviItem.SelectedItem.ToString(), cbSettingsEntities.SelectedItem.ToString());
            }
            else
            {
                m_Controller.ReplaceSettingsEntity(lbNaviItem.SelectedItem.ToString(), cbSettingsEntities.SelectedItem.ToString());
            }
        }
        catch (Exception ex)
        {                
            MessageBox.Show("Unspecified Program error occurred (" + ex.Message + ")", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Reads the fetch at the list index together with its type. Both are written back to the same
    /// index only when the dialog returns OK.
    /// </summary>
    private void btEditFetchXML_Click(object sender, EventArgs e)
    {
        try
        {
            if (lbNaviItem.SelectedIndex < 0)
            {
                throw new Exception("No navigation item selected. Deletion failed.");
            }

            if (lbFetchXML.SelectedIndex < 0)
            {
                throw new Exception("No fetch-xml item selected. Deletion failed.");
            }

            FetchXmlDialog fetchXMLForm = new FetchXmlDialog();
            fetchXMLForm.FetchXML = m_Controller.GetValueAt(lbNaviItem.SelectedItem.ToString(), lbFetchXML.SelectedIndex);
            fetchXMLForm.FetchType = m_Controller.GetFetchType(lbNaviItem.SelectedItem.ToString(), lbFetchXML.SelectedIndex);
            fetchXMLForm.ShowDialog();

            if (fetchXMLForm.DialogResult == DialogResult.OK)
            {
                m_Controller.SetItemDetails(lbNaviItem.SelectedItem.ToString(), fetchXMLForm.FetchXML, fetchXMLForm.FetchType, lbFetchXML.SelectedIndex);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error editing FetchXML-Item (Reason: " + ex.Message + ")", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Deletes by position; the fetch list shown is not rebuilt by this handler.
    /// </summary>
    private void btDeleteFetchXML_Click(object sender, EventArgs e)
    {
        try
        {
            if (lbNaviItem.SelectedIndex < 0)
            {
                throw new Exception("No navigation item selected. Deletion failed.");
            }

            if (lbFetchXML.SelectedIndex < 0)
            {
                throw new Exception("No fetch-xml item selected. Deletion failed.");
            }

            m_Controller.DeleteFetchXml(lbNaviItem.SelectedItem.ToString(), lbFetchXML.SelectedIndex);                
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error deleting FetchXML-Item (Reason: " + ex.Message + ")", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// The new fetch XML and its type go to the controller for the selected item; the fetch list is
    /// not rebuilt by this handler.
    /// </summary>
    private void btAddFetchXML_Click(object sender, EventArgs e)
    {
        try
        {
            if (lbNaviItem.SelectedIndex < 0)
            {
                throw new Exception("No navigation item selected. Adding failed.");
            }

            FetchXmlDialog fetchXMLForm = new FetchXmlDialog();
            fetchXMLForm.Text = "Add Fetch-XML";
            fetchXMLForm.ShowDialog();

            if (fetchXMLForm.DialogResult == DialogResult.OK)
            {
                m_Controller.AddFetchXml(fetchXMLForm.FetchXML, lbNaviItem.SelectedItem.ToString(), fetchXMLForm.FetchType);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error adding FetchXML-Item (Reason: " + ex.Message + ")", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Double-click reuses the edit path, including its selection checks and error messages.
    /// </summary>
    private void lbFetchXML_DoubleClick(object sender, EventArgs e)
    {
        btEditFetchXML_Click(sender, e);
    }

    /// <summary>
    /// Debug output goes through ManagedConnection only when DebugFlags.IsDebug() is true, while
    /// the message box is shown on every failure.
    /// </summary>
    private void btSaveToXML_Click(object sender, EventArgs e)
    {
        try
        {
            m_Controller.Save();
            MessageBox.Show("Saving was successful", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            if (DebugFlags.IsDebug())
                ManagedConnection.Instance.DebugMsg("Config-Tool-Error: " + ex.Message);
            if (DebugFlags.IsDebug())
                ManagedConnection.Instance.DebugMsg("StackTrace: " + ex.StackTrace);
            MessageBox.Show("Error saving your changes (Reason: " + ex.Message + ")" + Environment.NewLine + "Please send debugdp.log to support@configtool.example!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// The default button is No (Button2). On Yes, closeSilently is set before Close so that the
    /// FormClosing handler skips its own prompt.
    /// </summary>
    private void btCancel_Click(object sender, EventArgs e)
    {
        string message = "Do you really want to close the Configuration-Tool?";
        string caption = "";
        var buttons = MessageBoxButtons.YesNo;
        var result = MessageBox.Show(message, caption, buttons,
                                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

        if (result == DialogResult.Yes)
        {
            this.closeSilently = true;
            this.Close();
        }
    }

    /// <summary>
    /// Prompts on any close not already confirmed by btCancel_Click, and any answer other than Yes
    /// cancels the close.
    /// </summary>
    private void MainConfigForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (!this.closeSilently)
        {
            string message = "Do you really want to close the Configuration-Tool?";
            string caption = "";
            var buttons = MessageBoxButtons.YesNo;
            var result = MessageBox.Show(message, caption, buttons,
                                         MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);

            if (result != DialogResult.Yes)
                e.Cancel = true;
        }

    }

    /// <summary>
    /// Runs when the "Don't use Default Fetch" checkbox changes, where Checked means the default
    /// fetch is disabled. It acts only on items present in the default document. It changes the
    /// combo box, whose own handler passes the entity change to the controller, and then stores the
    /// flag.
    /// </summary>
    public void UseDefaultFetchChanged(object sender, EventArgs e)
    {           
        try
        {
            // With no nav item selected there is no item to switch.
            if (lbNaviItem.SelectedIndex < 0)
                return;

            // ConfigDocument is pointed at DefaultDocument so that HasItem looks in the defaults,
            // then it is restored.
            XmlDocument xmlDocument = m_Model.ConfigDocument;
            m_Model.ConfigDocument = m_Model.DefaultDocument;
            bool notSpecified = false;
            if (!m_Model.HasItem(lbNaviItem.SelectedItem.ToString()))
                notSpecified = true;

            m_Model.ConfigDocument = xmlDocument;

            // Items missing from the defaults have nothing to fall back to, so their flag is not
            // stored either.
            if (notSpecified)
                return;

            if (cbUseDefaultFetch.Checked)
            {
                // Selecting the empty entry makes cbSettingsEntities_SelectedIndexChanged remove
                // the item's settings entity, as long as m_DisableEvent is false.
                cbSettingsEntities.SelectedIndex = 0;
            }
            else
            {
                // Same swap as above: the entity is read from the defaults and then selected, and
                // the combo handler adds or replaces it.
                XmlDocument xmlDoc = m_Model.ConfigDocument;
                m_Model.ConfigDocument = m_Model.DefaultDocument;
                var settingsEntity = m_Model.ReadSetting(lbNaviItem.SelectedItem.ToString());
                m_Model.ConfigDocument = xmlDoc;
                cbSettingsEntities.SelectedItem = settingsEntity;
            }

           // bool.ToString stores "True" or "False", the same value
           // lbNaviItem_SelectedIndexChanged reads back under this key.
           AppContext.Instance.ConfigurationReader.SetValue(lbNaviItem.SelectedItem.ToString() + "DefaultFetchDisabled", cbUseDefaultFetch.Checked.ToString());
        }
        catch (Exception ex)
        {
            if (DebugFlags.IsDebug())
                ManagedConnection.Instance.DebugMsg("Config-Tool-Error: " + ex.Message);
            if (DebugFlags.IsDebug())
                ManagedConnection.Instance.DebugMsg("StackTrace: " + ex.StackTrace);
            MessageBox.Show("Unspecified Error (" + ex.Message + ")" + Environment.NewLine + "Please send debugdp.log to support@configtool.example!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Delegates the import to the controller. Errors are logged in debug mode and shown as in
    /// btSaveToXML_Click.
    /// </summary>
    private void btImportOldFetches_Click(object sender, EventArgs e)
    {
        try
        {
            m_Controller.ImportDefaultItems();
        }
        catch (Exception ex)
        {
            if (DebugFlags.IsDebug())
                ManagedConnection.Instance.DebugMsg("Config-Tool-Error: " + ex.Message);
            if (DebugFlags.IsDebug())
                ManagedConnection.Instance.DebugMsg("StackTrace: " + ex.StackTrace);
            MessageBox.Show("Error loading LineItemCount data (Reason: " + ex.Message + ")" + Environment.NewLine + "Please send debugdp.log to support@configtool.example!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Asks whether to save first, with No as the default, then resets whatever the answer is. If
    /// SaveBeforeReset throws, the reset is skipped and the error is shown.
    /// </summary>
    private void btLoadLatestLineItemCount_Click(object sender, EventArgs e)
    {
        try
        {
            var result = MessageBox.Show("Do you wish to save your current settings?", "Save settings?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (result == DialogResult.Yes)
            {
                m_Controller.SaveBeforeReset();
                MessageBox.Show("LineItemCount data saving was successful!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            m_Controller.Reset();
            MessageBox.Show("LineItemCount data loaded successfully.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        catch (Exception ex)
        {
            if (DebugFlags.IsDebug())
                ManagedConnection.Instance.DebugMsg("Config-Tool-Error: " + ex.Message);
            if (DebugFlags.IsDebug())
                ManagedConnection.Instance.DebugMsg("StackTrace: " + ex.StackTrace);
            MessageBox.Show("Error loading LineItemCount data (Reason: " + ex.Message + ")" + Environment.NewLine + "Please send debugdp.log to support@configtool.example!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
