/*
 * Holds SettingsController's change tracking, debug-mode and language helpers, and the
 * default-value setup for a settings entity. HasChanged and SetAllUnchanged walk the controller's
 * own non-public fields by reflection and then handle Frse through the singleton. ReadDebugMode
 * and SaveDebugMode move the Debug flag to and from the debug appSettings key in Web.config under
 * the installation directory. InsertDefaultValuesStatic fills only empty settings and always
 * rewrites ServerVersionNo. For four relationship templates it first swaps an unedited old default
 * for the new one, then fills any key that is still empty.
 */
using System;
using System.Text;
using DocumentsCorePackServerConfig.Classes;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using ALVORIA.CrmDataProvider.Forms;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using System.Reflection;


namespace DocumentsCorePackServerConfig.Controller
{
    public partial class SettingsController
    {
        /// <summary>
        /// Empties the whole SDK message step collection of the exported solution's customization
        /// in one call, rather than removing a chosen step. A null exportedSolution or
        /// Customization throws NullReferenceException.
        /// </summary>
        public void UnregisterPlugin()
        {
            this.exportedSolution.Customization.SDKMessageSteps.Clear();
        }

        /// <summary>
        /// Aggregate dirty flag across the controller's state holders, with SetAllUnchanged as its
        /// reset. The reflection scan runs again on every read, so its cost grows with the number
        /// of fields.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                // Every private instance field whose type has a public HasChanged property is
                // polled through reflection. The first one reporting true ends the scan, and a
                // field that throws is logged and counts as unchanged.
                FieldInfo[] fis = typeof(SettingsController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
                PropertyInfo pi;
                // The field list covers fields declared in every partial part of
                // SettingsController. A new non-public field whose type has a public HasChanged is
                // therefore picked up with no further code.
                foreach (FieldInfo fi in fis)
                {
                    // Only a public instance property named HasChanged qualifies. A field type
                    // without one, such as string or int, yields null and is skipped.
                    pi = fi.FieldType.GetProperty("HasChanged", BindingFlags.Instance | BindingFlags.Public);
                    if (pi != null)
                    {
                        // The cast to bool also throws when HasChanged returns null or a non-bool
                        // value. That lands in the same catch and counts as unchanged.
                        try
                        {
                            // When the field holds null, GetValue on the instance property throws.
                            // That exception is caught below, so an unset field is treated as
                            // unchanged.
                            if ((bool)pi.GetValue(fi.GetValue(this), null))
                            {
                                // With verbose debugging on, the name of the field that stopped
                                // the scan is logged before true is returned. Fields after it are
                                // never polled.
                                if (DebugFlags.IsVerboseDebug())
                                    ManagedConnection.Instance.DebugMsg("[SettingsController.HasChanged] " + fi.Name + " changed");
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged only when verbose debugging is on. Otherwise a
                            // failing field is skipped silently and the loop moves on.
                            if (DebugFlags.IsVerboseDebug())
                                ManagedConnection.Instance.DebugMsg("SettingsController.HasChanged error get haschange property: " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }

                // Frse is checked separately after the field scan, and through the singleton
                // rather than this instance.
                if (SettingsController.Instance.Frse.HasChanged)
                {
                    // Reached only when no scanned field reported true; the log calls this change
                    // Labels.
                    if (DebugFlags.IsVerboseDebug())
                        ManagedConnection.Instance.DebugMsg("[SettingsController.HasChanged] Labels changed");
                    return true;
                }

                // False means neither the reflected fields nor Frse reported a change, which
                // includes the case where every poll threw.
                return false;
            }
        }

        /// <summary>
        /// Resets the flags that HasChanged reads. Afterwards HasChanged can still report true for
        /// a field whose type has a public HasChanged but no non-public SetUnchanged, or whose
        /// reset threw.
        /// </summary>
        internal void SetAllUnchanged()
        {
            if (DebugFlags.IsVerboseDebug())
                ManagedConnection.Instance.DebugMsg("SettingsController.SetAllUnchanged");
            
            // Uses the same flags as the HasChanged scan, so both walks see the same fields.
            FieldInfo[] fis = typeof(SettingsController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo mi;
            foreach (FieldInfo fi in fis)
            {
                // SetUnchanged is looked up as a non-public instance method, while HasChanged is
                // looked up as public. A field type needs both for its state to be reset and
                // detected. Any exception from the call is ignored, so one failing field does not
                // stop the others from being reset.
                mi = fi.FieldType.GetMethod("SetUnchanged", BindingFlags.NonPublic | BindingFlags.Instance);
                if (mi != null)
                {
                    try
                    {
                        // A null field makes Invoke throw, and the empty catch swallows it, so
                        // unset fields are skipped here just as they count as unchanged in
                        // HasChanged. A SetUnchanged that throws reaches the catch wrapped in
                        // TargetInvocationException and is ignored too.
                        mi.Invoke(fi.GetValue(this), null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Frse is reset last, through the singleton, to match its separate check in
            // HasChanged.
            SettingsController.Instance.Frse.SetUnchanged();
        }

        /// <summary>
        /// Returns one code per XML file in the localization folder under the installation
        /// directory, in the order GetFiles returns them; nothing is sorted here.
        /// </summary>
        public string[] GetLanguages()
        {
            if (DebugFlags.IsVerboseDebug())
                ManagedConnection.Instance.DebugMsg("SettingsController.GetLanguages ");
            
            // The folder is resolved through AppContext on every call, so the list reflects the
            // files present at that moment.
            string folder = Path.Combine(AppContext.Instance.InstallationDirectory, "localization");
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(folder);
            // Only the top folder is searched; subfolders of localization are not.
            FileInfo[] fis = di.GetFiles("*.xml");

            // The array has exactly one slot per matching file. For example, de.xml and en.xml
            // give de and en, in the order GetFiles returned the files.
            string[] languages = new string[fis.Length];
            for (int i = 0; i < fis.Length; i++)
            {
                // The language code is the file name without its extension. Replace removes every
                // ".xml" in the name, not only the one at the end. An empty localization folder
                // gives an empty array, and a missing folder throws.
                languages[i] = fis[i].Name.Replace(".xml", "");
            }

            return languages;
        }

        /// <summary>
        /// checks if the crm integrated sharepoint is enabled
        /// </summary>
        public bool IsCrmIntegratedSharePointEnabled
        {
            get
            {
                if (DebugFlags.IsVerboseDebug())
                    ManagedConnection.Instance.DebugMsg("SettingsController.IsCrmIntegratedSharePointEnabled ");
                
                // The answer covers only the entities the connection lists as customizable, and
                // the list is read again on every get.
                foreach (Microsoft.Xrm.Sdk.Metadata.EntityMetadata emd in AppContext.Instance.CRMConn.CustomizeableEntities)
                {
                    // IsDocumentManagementEnabled is nullable. A null value counts as disabled,
                    // and the first entity with it set to true ends the search.
                    if (emd.IsDocumentManagementEnabled != null && (bool)emd.IsDocumentManagementEnabled)
                        return true;
                }
                // Also false when the connection lists no entities at all.
                return false;
            }
        }

        /// <summary>
        /// Counterpart of SaveDebugMode. It reads the debug key from the appSettings section of
        /// Web.config, and a missing file, missing key, malformed XML or non-boolean value all give
        /// false rather than an exception.
        /// </summary>
        private bool ReadDebugMode()
        {
            try
            {
                string path = Path.Combine(AppContext.Instance.InstallationDirectory, "Web.config");
                // A missing Web.config returns false before anything is opened. When the file
                // exists, the StreamReader created next still honours a byte-order mark, so a
                // UTF-8 file with a BOM is decoded as UTF-8 despite Encoding.Default.
                if (!File.Exists(path))
                    return false;
                // The file is read with the system default ANSI code page, not as UTF-8.
                XmlTextReader xtrIn = new XmlTextReader(new StreamReader(path, Encoding.Default));
                // A null resolver keeps the parser from fetching external DTDs or entities while
                // the config file is loaded.
                xtrIn.XmlResolver = null;
                XmlDocument xmlConfig = new XmlDocument();
                try
                {
                    // If Load throws on malformed XML, the finally still closes the reader, and
                    // the outer catch turns the error into false.
                    xmlConfig.Load(xtrIn);
                }
                finally
                {
                    xtrIn.Close();
                }
                //Read nodes from xml document
                XmlNode node = FindNode("appSettings", xmlConfig.ChildNodes);
                // The debug key is looked up in the child nodes of appSettings through
                // GetValueFromWebConfig, which gives an empty string when no entry carries that
                // key.
                string val = GetValueFromWebConfig("debug", node.ChildNodes);
                // An empty value and a missing key both fail this test and fall through to the
                // final false.
                if (val != String.Empty)
                {
                    // Convert.ToBoolean accepts only "true" or "false" in any letter case. Any
                    // other value throws and is caught below, giving false. A missing appSettings
                    // node also ends in the catch and returns false.
                    return Convert.ToBoolean(val);
                }
                return false;
            }
            catch (Exception)
            {
                //do nothing - its OK, if there is no value yet
                return false;
            }
        }

        /// <summary>
        /// Method to set the web.config-value for debug mode.
        /// </summary>
        private void SaveDebugMode()
        {
            // Writes Debug back to the same Web.config in the installation directory that
            // ReadDebugMode reads. Debug is read when the value is built, so the saved text is its
            // state at the time of this call.
            WebConfigWriter lvWebConfig = new WebConfigWriter(AppContext.Instance.InstallationDirectory);
            // Subscribed before the edit and the save, so messages from both steps reach OnLog.
            lvWebConfig.OnLog += new WebConfigWriter.LogEvent(OnLog);
            // The value is written in lower case, "true" or "false", which ReadDebugMode parses
            // back. An existing debug key is updated rather than duplicated.
            lvWebConfig.EditWebConfigByAddOrUpdateAppSetting("debug", Debug.ToString().ToLower());
            lvWebConfig.SaveWebConfig(true);
        }

        /// <summary>
        /// Debug log-method
        /// </summary>
        private void OnLog(string msg)
        {
            // Used as the WebConfigWriter's log handler; a message is dropped unless verbose
            // debugging is on when it arrives.
            if (DebugFlags.IsVerboseDebug())
                ManagedConnection.Instance.DebugMsg(msg);
        }
        /// <summary>
        /// Finds the value in webConfig
        /// </summary>
        private string GetValueFromWebConfig(string key, XmlNodeList nodes)
        {
            // The match is left to FindNodeByAttribute on the key attribute. When it returns null,
            // the key is treated as absent.
            XmlNode node = FindNodeByAttribute("key", key, nodes, false);
            if (node != null)
            {
                // If the matching node has no value attribute, GetNamedItem returns null and this
                // line throws. In ReadDebugMode that ends in its catch and returns false.
                return node.Attributes.GetNamedItem("value").Value;
            }
            // An empty string means the key was not found. Callers cannot tell this apart from a
            // key whose value is empty.
            return String.Empty;
        }

        #region InsertDefaultValue methodes

        /// <summary>
        /// Instance wrapper over the static version; like the three-argument static overload, it
        /// writes with isCached set to true.
        /// </summary>
        private void InsertDefaultValue(SettingsEntity se, string key, string value)
        {
            InsertDefaultValueStatic(se, key, value);
        }

        /// <summary>
        /// Public and static, so defaults can be filled in without a SettingsController instance;
        /// it fixes isCached to true.
        /// </summary>
        public static void InsertDefaultValueStatic(SettingsEntity se, string key, string value)
        {
            InsertDefaultValueStatic(se, key, value, true);
        }

        /// <summary>
        /// Instance wrapper that passes isCached through unchanged.
        /// </summary>
        private void InsertDefaultValue(SettingsEntity se, string key, string value, bool isCached)
        {
            InsertDefaultValueStatic(se, key, value, isCached);
        }

        public static void InsertDefaultValueStatic(SettingsEntity se, string key, string value, bool isCached)
        {
            // A setting is written only when its current value is null or empty, so an existing
            // value, including one the user changed, is never overwritten. A key that holds an
            // empty string counts as unset and gets the default.
            if (string.IsNullOrEmpty(se.GetValue(key)))
            {
                // isCached is handed to SetValue as given; this method never reads it itself.
                se.SetValue(key, value, isCached);
            }
        }

        #endregion InsertDefaultValue methodes



        /// <summary>
        /// Inserts Default Values for all new or changed settings
        /// </summary>
        /// <param name="se"></param>
        /// <param name="strAssemblyPath"></param>
        public void InsertDefaultValues(SettingsEntity se, string strAssemblyPath)
        {
            // The instance overload always loads the assembly version from the path, or reads it
            // from the executing assembly, rather than taking a caller-supplied version.
            InsertDefaultValuesStatic(se, strAssemblyPath, null, false);
        }

        /// <summary>
        /// Runs top to bottom on se: empty keys get defaults, ServerVersionNo is always rewritten
        /// part-way through, and the four DOCX relationship templates are upgraded before they are
        /// filled. versionStr matters only when strAssemblyPath is null or empty. A second run
        /// leaves filled keys and upgraded templates as they are, and only ServerVersionNo is
        /// written unconditionally.
        /// </summary>
        public static void InsertDefaultValuesStatic(SettingsEntity se, string strAssemblyPath, string versionStr = null, bool ignoreController = false)
        {
            if (DebugFlags.IsVerboseDebug())
                ManagedConnection.Instance.DebugMsg("SettingsController.InsertDefaultValues");

            // The language default is a code without an extension, the same form GetLanguages
            // returns for a localization file.
            InsertDefaultValueStatic(se, "language", "en");

            // Three comma-separated entries, each an attribute name and a short suffix joined by a
            // hyphen. As with every call here, a stored non-empty value wins.
            InsertDefaultValueStatic(se, "NamesToCut", "parentcustomerid-pc1,parentaccountid-pa1,nationnameid-nn1");
            // The default consists of entries split by line breaks. Each entry pairs a character
            // reference with its replacement, separated by "|", and a comma starts each entry
            // after the first.
            InsertDefaultValueStatic(se, "ReplaceSpecialChars", "&#x000D;&#x000A;|" + Environment.NewLine +
                                                                ",&#x2013;|-,&#x000A;|" + Environment.NewLine +
                                                                ",&#x000D;|");
            // Because the test is IsNullOrEmpty, this key is written again with an empty string on
            // every run while it stays empty, and a null becomes an empty string.
            InsertDefaultValueStatic(se, "SPSServerName", "");
            // Each key is the prefix FolderDisplayAttribute followed directly by an entity's
            // logical name, with no separator, e.g. FolderDisplayAttributequote. Each value names
            // an attribute of that entity.
            InsertDefaultValueStatic(se, "FolderDisplayAttributeincident", "title");
            InsertDefaultValueStatic(se, "FolderDisplayAttributequote", "quotenumber");
            InsertDefaultValueStatic(se, "FolderDisplayAttributesalesorder", "ordernumber");
            InsertDefaultValueStatic(se, "FolderDisplayAttributeaccount", "name");
            InsertDefaultValueStatic(se, "FolderDisplayAttributelead", "fullname");
            InsertDefaultValueStatic(se, "FolderDisplayAttributeinvoice", "invoicenumber");
            InsertDefaultValueStatic(se, "FolderDisplayAttributecontact", "fullname");

            // The flag is stored as the text false, not as a bool.
            InsertDefaultValueStatic(se, "IsPerUserLicense", "false");
            InsertDefaultValueStatic(se, "PerUserLicenseField", "alvoria_peruserlicensingdocumentscorepack");

            // The same seven entity and attribute pairs as the FolderDisplayAttribute keys, under
            // another prefix. Changing one list does not update the other.
            InsertDefaultValueStatic(se, "DocumentSummaryDisplayAttributeincident", "title");
            InsertDefaultValueStatic(se, "DocumentSummaryDisplayAttributequote", "quotenumber");
            InsertDefaultValueStatic(se, "DocumentSummaryDisplayAttributesalesorder", "ordernumber");
            InsertDefaultValueStatic(se, "DocumentSummaryDisplayAttributeaccount", "name");
            InsertDefaultValueStatic(se, "DocumentSummaryDisplayAttributelead", "fullname");
            InsertDefaultValueStatic(se, "DocumentSummaryDisplayAttributeinvoice", "invoicenumber");
            InsertDefaultValueStatic(se, "DocumentSummaryDisplayAttributecontact", "fullname");
            // A stored false is not empty, so it is kept over this true default.
            InsertDefaultValueStatic(se, "SPSnewFolderForEachRowDefault", "true");

            // Every branch below assigns strVersion, so this empty starting value is never what
            // gets written.
            String strVersion = String.Empty;
            // A non-empty path takes the assembly route even when versionStr is also given, and
            // versionStr is then ignored.
            if (!String.IsNullOrEmpty(strAssemblyPath))
            {
                // In this branch the stored version can only rise, because it is kept when it is
                // higher. The LoadFrom branch instead overwrites it with the loaded file's
                // version, even if that is lower.
                if (AppContext.Instance.UseExecutingAssemblyVersion)
                {
                    // GetExecutingAssembly returns the assembly that holds this code, not the
                    // server DLL that the other branch loads.
                    Assembly assem = Assembly.GetExecutingAssembly();
                    Version vAssem = assem.GetName().Version;
                    Version vSettingAssem = null;
                    try
                    {
                        vSettingAssem = new Version(se.GetValue("ServerVersionNo"));
                    }
                    catch { }
                    // Version.CompareTo returns a positive value for a null argument. If
                    // ServerVersionNo is missing or unparsable, vSettingAssem stays null and the
                    // executing assembly's version is used. Otherwise the higher of the two
                    // versions wins, so a stored 5.2 is kept when the assembly is 5.1.
                    if (vAssem.CompareTo(vSettingAssem) > 0)
                        strVersion = vAssem.ToString();
                    else
                        strVersion = vSettingAssem.ToString();

                }
                else
                {
                    // assem starts null so that a failed LoadFrom can be told apart from a
                    // successful one below.
                    Assembly assem = null;
                    // If the server assembly cannot be loaded from the bin folder under the given
                    // path, the version falls back to "4.0". If the load succeeds, the assembly's
                    // own version overwrites any earlier value.
                    try { assem = Assembly.LoadFrom(strAssemblyPath + "\\bin\\DocumentsCorePackServer.dll"); }
                    catch { strVersion = "4.0"; }

                    if (assem != null) strVersion = assem.GetName().Version.ToString();
                }
            }
            else
            {
                // With no assembly path, the caller's versionStr is used as given. It may be null,
                // and it is still written to ServerVersionNo below.
                strVersion = versionStr;
            }
            // ServerVersionNo is always overwritten, unlike the settings around it, which are only
            // filled in when empty.
            se.SetValue("ServerVersionNo", strVersion);
            // Plain comma-separated lists of entity logical names, with no spaces after the
            // commas.
            InsertDefaultValueStatic(se, "EntitiesNotMultiple", "quote,salesorder,invoice,opportunity");
            InsertDefaultValueStatic(se, "EntitiesMoreContacts", "quote,salesorder,invoice");
            // Three table names in the same order as the three entities of EntitiesMoreContacts.
            InsertDefaultValueStatic(se, "EntitiesMoreContactsTables", "contactquotes,contactorders,contactinvoice");
            InsertDefaultValueStatic(se, "EntitiesDontShow", "invoicedetail,quotedetail,opportunityproduct");
            // Four comma-separated entries of four hyphen-separated parts each. The invoice entry
            // ends with a hyphen, so its fourth part is empty, while the other entries end in a
            // name such as quoteid.
            InsertDefaultValueStatic(se, "EntitiesEXTRA", "Opportunity-Opportunity Product-opportunityproduct-opportunityid," +
                                                                            "Quote-Quote Product-quotedetail-quoteid," +
                                                                            "SalesOrder-Order Product-salesorderdetail-salesorderid," +
                                                                            "Invoice-Invoice Product-invoicedetail-");
            // Four entries of four hyphen-separated parts; each starts and ends with the same
            // name, e.g. quotedetail-quoteid-quote-quotedetail.
            InsertDefaultValueStatic(se, "EntitiesExtraCurve", "quotedetail-quoteid-quote-quotedetail,invoicedetail-invoiceid-invoice-invoicedetail,salesorderdetail-salesorderid-salesorder-salesorderdetail,opportunityproduct-opportunityid-opportunity-opportunityproduct");
            InsertDefaultValueStatic(se, "AdditionalEntities", "pricelevel,territory");

            // The two unsuffixed keys and the two Crm4 keys are separate settings, each filled on
            // its own.
            InsertDefaultValueStatic(se, "SPSActivityField", "alvoria_sharepointdocumentlink2011");
            InsertDefaultValueStatic(se, "FxActivityField", "alvoria_fileexplorerdocumentlink2011");
            InsertDefaultValueStatic(se, "SPSActivityFieldCrm4", "alvoria_sharepointdoclink");
            InsertDefaultValueStatic(se, "FxActivityFieldCrm4", "alvoria_fileexplorerdoclink");

            #region DOCX_1_Ref
            // Old and new templates are parsed with LoadXml, so their OuterXml strings are built
            // the same way as the stored value's. With PreserveWhitespace at its default of false,
            // whitespace-only gaps between tags are dropped, so indentation alone never blocks a
            // match. Spaces inside element text, such as fetchxml, still count.
            XmlDocument xmlDoc_1_OldDefault = new XmlDocument();
            // The fetch queries sit inside fetchxml as escaped text, not as child elements, so
            // they are compared character by character as part of the string.
            xmlDoc_1_OldDefault.LoadXml("<relationships>" +
                            "  <relationship>" +
                            "  <mainentityno>2</mainentityno>" +
                            "  <localization>" +
                            "  <de>" +
                            "  <headertext>Alle Kontakte</headertext>" +
                            "  <detailedtext>Fügen Sie eine Tabelle mit allen&lt;br/&gt;zugehörigen Kontakten ein.</detailedtext>" +
                            "  </de>" +
                            "  </localization>" +
                            "  <headertext>All Contacts</headertext>" +
                            "  <detailedtext>Insert a table of contacts associated with this account</detailedtext>" +
                            "  <fetchxml>&lt;fetch mapping='logical'&gt;" +
                            "  &lt;entity name='contact'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;filter type='and'&gt;" +
                            "  &lt;condition attribute='parentcustomerid' operator='in'&gt;" +
                            "  &lt;value&gt;qid&lt;/value&gt;" +
                            "  &lt;/condition&gt;" +
                            "  &lt;/filter&gt;" +
                            "  &lt;/entity&gt;" +
                            " &lt;/fetch&gt;" +
                            " </fetchxml>" +
                            "  </relationship>" +
                            "  <relationship>" +
                            "  <mainentityno>112</mainentityno>" +
                            "  <localization>" +
                            "  <de>" +
                            "  <headertext>Alle Anfragen</headertext>" +
                            "  <detailedtext>Fügen Sie eine Tabelle mit allen&lt;br/&gt;zugehörigen Anfragen ein.</detailedtext>" +
                            "  </de>" +
                            "  </localization>" +
                            "  <headertext>All Cases</headertext>" +
                            "  <detailedtext>Insert a table of cases associated with this account</detailedtext>" +
                            "  <fetchxml>&lt;fetch mapping='logical'&gt;" +
                            "  &lt;entity name='incident'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;filter type='and'&gt;" +
                            "  &lt;condition attribute='customerid' operator='in'&gt;" +
                            "  &lt;value&gt;qid&lt;/value&gt;" +
                            "  &lt;/condition&gt;" +
                            "  &lt;/filter&gt;" +
                            "  &lt;/entity&gt;" +
                            " &lt;/fetch&gt;" +
                            " </fetchxml>" +
                            "  </relationship> " +
                            "   <relationship>" +
                            "  <mainentityno>3</mainentityno>" +
                            "  <localization>" +
                            "  <de>" +
                            "  <headertext>Alle Verkaufschancen</headertext>" +
                            "  <detailedtext>Fügen Sie eine Tabelle mit allen&lt;br/&gt;zugehörigen Verkaufschancen ein.</detailedtext>" +
                            "  </de>" +
                            "  </localization>" +
                            "  <headertext>All Opportunities</headertext>" +
                            "  <detailedtext>Insert a table of opportunities associated with this account</detailedtext>" +
                            "  <fetchxml>&lt;fetch mapping='logical'&gt;" +
                            "  &lt;entity name='opportunity'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;filter type='and'&gt;" +
                            "  &lt;condition attribute='customerid' operator='in'&gt;" +
                            "  &lt;value&gt;qid&lt;/value&gt;" +
                            "  &lt;/condition&gt;" +
                            "  &lt;/filter&gt;" +
                            "  &lt;/entity&gt;" +
                            " &lt;/fetch&gt;" +
                            " </fetchxml>" +
                            "  </relationship>" +
                            "  <relationship>" +
                            "  <mainentityno>1084</mainentityno>" +
                            "  <localization>" +
                            "  <de>" +
                            "  <headertext>Alle Angebote</headertext>" +
                            "  <detailedtext>Fügen Sie eine Tabelle mit allen&lt;br/&gt;zugehörigen Angeboten ein.</detailedtext>" +
                            "  </de>" +
                            "  </localization>" +
                            "  <headertext>All Quotes</headertext>" +
                            "  <detailedtext>Insert a table of quotes associated with this account</detailedtext>" +
                            "  <fetchxml>&lt;fetch mapping='logical'&gt;" +
                            "  &lt;entity name='quote'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;filter type='and'&gt;" +
                            "  &lt;condition attribute='customerid' operator='in'&gt;" +
                            "  &lt;value&gt;qid&lt;/value&gt;" +
                            "  &lt;/condition&gt;" +
                            "  &lt;/filter&gt;" +
                            "  &lt;/entity&gt;" +
                            " &lt;/fetch&gt;" +
                            " </fetchxml>" +
                            "  </relationship>" +
                            "  <relationship>" +
                            "  <mainentityno>1090</mainentityno>" +
                            "  <localization>" +
                            "  <de>" +
                            "  <headertext>Alle Rechnungen</headertext>" +
                            "  <detailedtext>Fügen Sie eine Tabelle mit allen&lt;br/&gt;zugehörigen Rechnungen ein.</detailedtext>" +
                            "  </de>" +
                            "  </localization>" +
                            "  <headertext>All Invoices</headertext>" +
                            "  <detailedtext>Insert a table of invoices associated with this account</detailedtext>" +
                            "  <fetchxml>&lt;fetch mapping='logical'&gt;" +
                            "  &lt;entity name='invoice'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;filter type='and'&gt;" +
                            "  &lt;condition attribute='customerid' operator='in'&gt;" +
                            "  &lt;value&gt;qid&lt;/value&gt;" +
                            "  &lt;/condition&gt;" +
                            "  &lt;/filter&gt;" +
                            "  &lt;/entity&gt;" +
                            " &lt;/fetch&gt;" +
                            " </fetchxml>" +
                            "  </relationship>" +
                            " </relationships>");

            XmlDocument xmlDoc_1_Curr = null;
            // An empty or missing stored value leaves xmlDoc_1_Curr null, so no upgrade happens
            // here and the default is filled in further down. A non-empty value that is not
            // well-formed XML throws from LoadXml, and the exception leaves this method, so the
            // settings after this point are not filled in.
            if (se.GetValue("DOCX_1_Relationships", "") != "")
            {
                xmlDoc_1_Curr = new XmlDocument();
                // The stored value comes from settings, so resolving is turned off before LoadXml
                // parses it, as it is for Web.config.
                xmlDoc_1_Curr.XmlResolver = null;
                xmlDoc_1_Curr.LoadXml(se.GetValue("DOCX_1_Relationships", ""));
            }

            // Differs from the old default by a relationshipname attribute on every fetch element
            // and by the spacing and tabs inside each fetchxml text.
            XmlDocument xmlDoc_1_NewDefault = new XmlDocument();
            xmlDoc_1_NewDefault.LoadXml("<relationships>  <relationship>    <mainentityno>2</mainentityno>    <localization>        <de>            <headertext>Alle Kontakte</headertext>            <detailedtext>Fügen Sie eine Tabelle mit allen&lt;br/&gt;zugehörigen Kontakten ein.</detailedtext>        </de>    </localization>    <headertext>All Contacts</headertext>    <detailedtext>Insert a table of contacts associated with this account</detailedtext>    <fetchxml>&lt;fetch relationshipname='contact_customer_accounts' mapping='logical'&gt;     &lt;entity name='contact'&gt;\t\t  &lt;all-attributes /&gt;          &lt;filter type='and'&gt;               &lt;condition attribute='parentcustomerid' operator='in'&gt;                    &lt;value&gt;qid&lt;/value&gt;               &lt;/condition&gt;          &lt;/filter&gt;     &lt;/entity&gt;&lt;/fetch&gt;\t</fetchxml>  </relationship> <relationship>    <mainentityno>112</mainentityno>    <localization>        <de>            <headertext>Alle Anfragen</headertext>            <detailedtext>Fügen Sie eine Tabelle mit allen&lt;br/&gt;zugehörigen Anfragen ein.</detailedtext>        </de>    </localization>    <headertext>All Cases</headertext>    <detailedtext>Insert a table of cases associated with this account</detailedtext>    <fetchxml>&lt;fetch relationshipname='incident_customer_accounts'  mapping='logical'&gt;     &lt;entity name='incident'&gt;\t\t  &lt;all-attributes /&gt;          &lt;filter type='and'&gt;               &lt;condition attribute='customerid' operator='in'&gt;                    &lt;value&gt;qid&lt;/value&gt;               &lt;/condition&gt;          &lt;/filter&gt;     &lt;/entity&gt;&lt;/fetch&gt;\t</fetchxml>  </relationship>  <relationship>    <mainentityno>3</mainentityno>    <localization>        <de>            <headertext>Alle Verkaufschancen</headertext>            <detailedtext>Fügen Sie eine Tabelle mit allen&lt;br/&gt;zugehörigen Verkaufschancen ein.</detailedtext>        </de>    </localization>    <headertext>All Opportunities</headertext>    <detailedtext>Insert a table of opportunities associated with this account</detailedtext>    <fetchxml>&lt;fetch relationshipname='opportunity_customer_accounts' mapping='logical'&gt;     &lt;entity name='opportunity'&gt;\t\t  &lt;all-attributes /&gt;          &lt;filter type='and'&gt;               &lt;condition attribute='customerid' operator='in'&gt;                    &lt;value&gt;qid&lt;/value&gt;               &lt;/condition&gt;          &lt;/filter&gt;     &lt;/entity&gt;&lt;/fetch&gt;\t</fetchxml>  </relationship> <relationship>    <mainentityno>1084</mainentityno>    <localization>        <de>            <headertext>Alle Angebote</headertext>            <detailedtext>Fügen Sie eine Tabelle mit allen&lt;br/&gt;zugehörigen Angeboten ein.</detailedtext>        </de>    </localization>    <headertext>All Quotes</headertext>    <detailedtext>Insert a table of quotes associated with this account</detailedtext>    <fetchxml>&lt;fetch relationshipname='quote_customer_accounts' mapping='logical'&gt;     &lt;entity name='quote'&gt;\t\t  &lt;all-attributes /&gt;          &lt;filter type='and'&gt;               &lt;condition attribute='customerid' operator='in'&gt;                    &lt;value&gt;qid&lt;/value&gt;               &lt;/condition&gt;          &lt;/filter&gt;     &lt;/entity&gt;&lt;/fetch&gt;\t</fetchxml>  </relationship> <relationship>    <mainentityno>1090</mainentityno>    <localization>        <de>            <headertext>Alle Rechnungen</headertext>            <detailedtext>Fügen Sie eine Tabelle mit allen&lt;br/&gt;zugehörigen Rechnungen ein.</detailedtext>        </de>    </localization>    <headertext>All Invoices</headertext>    <detailedtext>Insert a table of invoices associated with this account</detailedtext>    <fetchxml>&lt;fetch relationshipname='invoice_customer_accounts' mapping='logical'&gt;     &lt;entity name='invoice'&gt;\t\t  &lt;all-attributes /&gt;          &lt;filter type='and'&gt;               &lt;condition attribute='customerid' operator='in'&gt;                    &lt;value&gt;qid&lt;/value&gt;               &lt;/condition&gt;          &lt;/filter&gt;     &lt;/entity&gt;&lt;/fetch&gt;\t</fetchxml>  </relationship></relationships>");

            // A stored DOCX_1_Relationships value is replaced only when its serialized XML equals
            // the old default exactly; any user edit, even whitespace inside an element, makes the
            // strings differ and the stored value is kept. The comparison is between two OuterXml
            // strings, so both documents go through the same parsing and serialization first.
            if (xmlDoc_1_Curr != null && xmlDoc_1_Curr.OuterXml == xmlDoc_1_OldDefault.OuterXml)
            {
                // The value written is OuterXml, so the whitespace between tags in the literal
                // above is not stored, while the tabs inside fetchxml text are.
                se.SetValue("DOCX_1_Relationships", xmlDoc_1_NewDefault.OuterXml);
            }
            #endregion

            #region DOCX_1084_Ref
            // Same upgrade pattern as DOCX_1, for a single relationship whose fetch joins a
            // product link-entity.
            XmlDocument xmlDoc_1084_OldDefault = new XmlDocument();
            xmlDoc_1084_OldDefault.LoadXml("<relationships>" +
                            "  <relationship>" +
                            "  <mainentityno>1089</mainentityno>" +
                            "  <localization>" +
                            "  <de>" +
                            "  <headertext>Angebots-Produkte</headertext>" +
                            "  <detailedtext>Fügen Sie eine Tabelle ein mit allen&lt;br/&gt;zugehörigen Produkten.</detailedtext>" +
                            "  </de>" +
                            "  </localization>" +
                            "  <headertext>Quote Products</headertext>" +
                            "  <detailedtext>Insert a table of products associated to this quote</detailedtext>" +
                            "  <fetchxml>&lt;fetch mapping='logical' version='1.0'&gt;" +
                            "  &lt;entity name='quotedetail'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;link-entity name='product' to='productid' from='productid' alias='quoteid_productid'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;/link-entity&gt;" +
                            "  &lt;filter type='and'&gt;" +
                            "  &lt;condition attribute='quoteid' operator='in'&gt;" +
                            "  &lt;value&gt;qid&lt;/value&gt;" +
                            "  &lt;/condition&gt;" +
                            "  &lt;/filter&gt;" +
                            "  &lt;/entity&gt;" +
                            " &lt;/fetch&gt;</fetchxml>" +
                            "  </relationship>" +
                            " </relationships>");

            // Each template block reads and parses its own key, so one template may be upgraded
            // while another is kept. A malformed DOCX_1084 value stops the method before
            // DOCX_1090, the global template and the fill-ins after them.
            XmlDocument xmlDoc_1084_Curr = null;
            if (se.GetValue("DOCX_1084_Relationships", "") != "")
            {
                xmlDoc_1084_Curr = new XmlDocument();
                xmlDoc_1084_Curr.XmlResolver = null;
                xmlDoc_1084_Curr.LoadXml(se.GetValue("DOCX_1084_Relationships", ""));
            }

            XmlDocument xmlDoc_1084_NewDefault = new XmlDocument();
            // Besides relationshipname on fetch, the new template puts a relationshipname and
            // link-type='outer' on the product link-entity.
            xmlDoc_1084_NewDefault.LoadXml("<relationships>  <relationship>    <mainentityno>1089</mainentityno>    <localization>        <de>            <headertext>Angebots-Produkte</headertext>            <detailedtext>Fügen Sie eine Tabelle ein mit allen&lt;br/&gt;zugehörigen Produkten.</detailedtext>        </de>    </localization>    <headertext>Quote Products</headertext>    <detailedtext>Insert a table of products associated to this quote</detailedtext>    <fetchxml>&lt;fetch relationshipname='quote_details'  mapping='logical' version='1.0'&gt;     &lt;entity name='quotedetail'&gt;           &lt;all-attributes /&gt;                      &lt;link-entity relationshipname='product_quote_details' name='product' to='productid' from='productid' link-type='outer' alias='quoteid_productid'&gt;          &lt;all-attributes /&gt;          &lt;/link-entity&gt;          &lt;filter type='and'&gt;               &lt;condition attribute='quoteid' operator='in'&gt;                    &lt;value&gt;qid&lt;/value&gt;               &lt;/condition&gt;          &lt;/filter&gt;     &lt;/entity&gt;&lt;/fetch&gt;</fetchxml>  </relationship></relationships>");

            if (xmlDoc_1084_Curr != null && xmlDoc_1084_Curr.OuterXml == xmlDoc_1084_OldDefault.OuterXml)
            {
                // A stored value already equal to the new template also fails the comparison and
                // is kept as it is, so running the upgrade twice changes nothing.
                se.SetValue("DOCX_1084_Relationships", xmlDoc_1084_NewDefault.OuterXml);
            }
            #endregion

            #region DOCX_1090_Ref
            // For invoices the new template adds relationshipname only on fetch. Unlike the quote
            // template, its link-entity gets no relationshipname and no link-type.
            XmlDocument xmlDoc_1090_OldDefault = new XmlDocument();
            xmlDoc_1090_OldDefault.LoadXml("<relationships>" +
                            "  <relationship>" +
                            "  <mainentityno>1091</mainentityno>" +
                            "  <localization>" +
                            "  <de>" +
                            "  <headertext>Rechnungs-Produkte</headertext>" +
                            "  <detailedtext>Fügen Sie eine Tabelle ein mit allen&lt;br/&gt;zugehörigen Produkten.</detailedtext>" +
                            "  </de>" +
                            "  </localization>" +
                            "  <headertext>Invoice Products</headertext>" +
                            "  <detailedtext>Insert a table of products associated to this invoice</detailedtext>" +
                            "  <fetchxml>&lt;fetch mapping='logical' version='1.0'&gt;" +
                            "  &lt;entity name='invoicedetail'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;link-entity name='product' to='productid' from='productid' alias='invoiceid_productid'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;/link-entity&gt;" +
                            "  &lt;filter type='and'&gt;" +
                            "  &lt;condition attribute='invoiceid' operator='in'&gt;" +
                            "  &lt;value&gt;qid&lt;/value&gt;" +
                            "  &lt;/condition&gt;" +
                            "  &lt;/filter&gt;" +
                            "  &lt;/entity&gt;" +
                            " &lt;/fetch&gt;</fetchxml>" +
                            "  </relationship>" +
                            " </relationships>");

            XmlDocument xmlDoc_1090_Curr = null;
            if (se.GetValue("DOCX_1090_Relationships", "") != "")
            {
                xmlDoc_1090_Curr = new XmlDocument();
                xmlDoc_1090_Curr.XmlResolver = null;
                xmlDoc_1090_Curr.LoadXml(se.GetValue("DOCX_1090_Relationships", ""));
            }

            // This is the form that the insert after the upgrade blocks writes into an empty
            // DOCX_1090_Relationships.
            XmlDocument xmlDoc_1090_NewDefault = new XmlDocument();
            xmlDoc_1090_NewDefault.LoadXml("<relationships>  <relationship>    <mainentityno>1091</mainentityno>    <localization>        <de>            <headertext>Rechnungs-Produkte</headertext>            <detailedtext>Fügen Sie eine Tabelle ein mit allen&lt;br/&gt;zugehörigen Produkten.</detailedtext>        </de>    </localization>    <headertext>Invoice Products</headertext>    <detailedtext>Insert a table of products associated to this invoice</detailedtext>    <fetchxml>&lt;fetch relationshipname='invoice_details' mapping='logical' version='1.0'&gt;     &lt;entity name='invoicedetail'&gt;           &lt;all-attributes /&gt;                      &lt;link-entity name='product' to='productid' from='productid' alias='invoiceid_productid'&gt;          &lt;all-attributes /&gt;          &lt;/link-entity&gt;          &lt;filter type='and'&gt;               &lt;condition attribute='invoiceid' operator='in'&gt;                    &lt;value&gt;qid&lt;/value&gt;               &lt;/condition&gt;          &lt;/filter&gt;     &lt;/entity&gt;&lt;/fetch&gt;</fetchxml>  </relationship></relationships>");

            if (xmlDoc_1090_Curr != null && xmlDoc_1090_Curr.OuterXml == xmlDoc_1090_OldDefault.OuterXml)
            {
                // Same exact-match rule: a partly edited invoice template stays as the user left
                // it.
                se.SetValue("DOCX_1090_Relationships", xmlDoc_1090_NewDefault.OuterXml);
            }
            #endregion

            #region DOCX_Global_Ref

            // Holds two relationships, and its old and new versions differ only in the spacing
            // inside the fetchxml text.
            XmlDocument xmlDoc_GLOBAL_OldDefault = new XmlDocument();
            xmlDoc_GLOBAL_OldDefault.LoadXml("<relationships>" +
                            "  <relationship>" +
                            "  <mainentityno>8</mainentityno>" +
                            "  <localization>" +
                            "  <de>" +
                            "  <headertext>Benutzer Info</headertext>" +
                            "  <detailedtext>Verwenden Sie all Felder des angemeldeten&lt;br/&gt;Benutzers in Ihrem Dokument.</detailedtext>" +
                            "  </de>" +
                            "  </localization>" +
                            "  <headertext>User Info</headertext>" +
                            "  <detailedtext>Use all the fields from the logged&lt;br/&gt;on user in your document.</detailedtext>" +
                            "  <fetchxml>&lt;fetch mapping='logical' version='1.0'&gt;" +
                            "  &lt;entity name='systemuser'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;filter&gt;" +
                            "  &lt;condition attribute='systemuserid' operator='eq-userid' /&gt;" +
                            "  &lt;/filter&gt;" +
                            "  &lt;/entity&gt;" +
                            " &lt;/fetch&gt;</fetchxml>" +
                            "  </relationship>" +
                            " <relationship>" +
                            "  <mainentityno>4207</mainentityno>" +
                            "  <localization>" +
                            "  <de>" +
                            "  <headertext>Alle Aktivitäten</headertext>" +
                            "  <detailedtext>Fügen Sie eine Tabelle ein mit allen&lt;br/&gt;zugehörigen Aktivitäten ein.</detailedtext>" +
                            "  </de>" +
                            "  </localization>" +
                            "  <headertext>All Activities</headertext>" +
                            "  <detailedtext>Insert table of activities attached to this account</detailedtext>" +
                            "  <fetchxml>&lt;fetch mapping='logical'&gt;" +
                            "  &lt;entity name='activitypointer'&gt;" +
                            "  &lt;all-attributes /&gt;" +
                            "  &lt;filter type='and'&gt;" +
                            "  &lt;condition attribute='regardingobjectid' operator='in'&gt;" +
                            "  &lt;value&gt;qid&lt;/value&gt;" +
                            "  &lt;/condition&gt;" +
                            "  &lt;/filter&gt;" +
                            "  &lt;/entity&gt;" +
                            " &lt;/fetch&gt;</fetchxml>" +
                            "  </relationship>" +
                            " </relationships>");

            XmlDocument xmlDoc_GLOBAL_Curr = null;
            if (se.GetValue("DOCX_Global_Relationships", "") != "")
            {
                xmlDoc_GLOBAL_Curr = new XmlDocument();
                xmlDoc_GLOBAL_Curr.XmlResolver = null;
                xmlDoc_GLOBAL_Curr.LoadXml(se.GetValue("DOCX_Global_Relationships", ""));
            }

            // The new global template still has no relationshipname attribute on either fetch,
            // unlike the DOCX_1, 1084 and 1090 templates.
            XmlDocument xmlDoc_GLOBAL_NewDefault = new XmlDocument();
            xmlDoc_GLOBAL_NewDefault.LoadXml("<relationships>  <relationship>    <mainentityno>8</mainentityno>    <localization>        <de>            <headertext>Benutzer Info</headertext>            <detailedtext>Verwenden Sie all Felder des angemeldeten&lt;br/&gt;Benutzers in Ihrem Dokument.</detailedtext>        </de>    </localization>    <headertext>User Info</headertext>    <detailedtext>Use all the fields from the logged&lt;br/&gt;on user in your document.</detailedtext>    <fetchxml>&lt;fetch mapping='logical' version='1.0'&gt;     &lt;entity name='systemuser'&gt;          &lt;all-attributes /&gt;          &lt;filter&gt;               &lt;condition attribute='systemuserid' operator='eq-userid' /&gt;          &lt;/filter&gt;     &lt;/entity&gt;&lt;/fetch&gt;</fetchxml>  </relationship><relationship>    <mainentityno>4207</mainentityno>  <localization>        <de>            <headertext>Alle Aktivitäten</headertext>            <detailedtext>Fügen Sie eine Tabelle ein mit allen&lt;br/&gt;zugehörigen Aktivitäten ein.</detailedtext>        </de>    </localization>    <headertext>All Activities</headertext>    <detailedtext>Insert table of activities attached to this account</detailedtext>    <fetchxml>&lt;fetch mapping='logical'&gt;     &lt;entity name='activitypointer'&gt;                     &lt;all-attributes /&gt;             &lt;filter type='and'&gt;               &lt;condition attribute='regardingobjectid' operator='in'&gt;                    &lt;value&gt;qid&lt;/value&gt;               &lt;/condition&gt;          &lt;/filter&gt;     &lt;/entity&gt;&lt;/fetch&gt;</fetchxml>  </relationship></relationships>");

            if (xmlDoc_GLOBAL_Curr != null && xmlDoc_GLOBAL_Curr.OuterXml == xmlDoc_GLOBAL_OldDefault.OuterXml)
            {
                // Since only the fetchxml spacing changes, this upgrade alters the stored text but
                // not any query attribute.
                se.SetValue("DOCX_Global_Relationships", xmlDoc_GLOBAL_NewDefault.OuterXml);
            }
            #endregion

            // These four inserts run after the upgrade blocks, so an empty key gets the current
            // template and an upgraded key already holds it, which the insert then leaves alone.
            // Running them before the upgrade checks would make every fresh value look non-empty,
            // and the old-default comparison would be checked against the new template instead.
            InsertDefaultValueStatic(se, "DOCX_1_Relationships", xmlDoc_1_NewDefault.OuterXml, true);
            InsertDefaultValueStatic(se, "DOCX_1084_Relationships", xmlDoc_1084_NewDefault.OuterXml, true);
            InsertDefaultValueStatic(se, "DOCX_1090_Relationships", xmlDoc_1090_NewDefault.OuterXml, true);
            // After this the four template keys are never empty, so a later run only compares them
            // against the old defaults.
            InsertDefaultValueStatic(se, "DOCX_Global_Relationships", xmlDoc_GLOBAL_NewDefault.OuterXml, true);

            // This default is filled in only when no server URL is stored yet.
            InsertDefaultValueStatic(se, "DCPServerUrl", "http://localhost");
            // The plug-in calls the server at DCPServerUrl:WebApplicationPort; the default server's port.
            InsertDefaultValueStatic(se, "WebApplicationPort", "80");


        }

    }
}
