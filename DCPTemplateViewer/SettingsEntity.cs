/*
 * Loads label translations for the current user language through a two-step exchange with
 * JavaScript on the hosting page, then serves them by label name. A single instance, obtained
 * through Instance, registers itself as the scriptable object "SettingsEntity" so page script can
 * call its two [ScriptableMember] callbacks. RetrieveDCPSettingsKeyGuidBegin asks the page for the
 * settings record id; that callback stores the id and requests the language file, whose callback
 * fills labelLocalization. Each branch that does not wait on the page invokes
 * getLanguageFileComplete, while a caught exception skips it.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Browser;

namespace DCPTemplateViewer
{
    public class SettingsEntity
    {
        private const String englishLanguageId = "1033";

        private Connection con = null;

        private String dcpSettingsId = String.Empty;

        /// <summary>
        /// The outer key is the lowercased label name, the inner key the language id, and the value
        /// the translation. For example, a LabelValues row with name "Save" and value "Speichern"
        /// loaded while the language is "1031" gives labelLocalization["save"]["1031"].
        /// </summary>
        private Dictionary<String, Dictionary<String, String>> labelLocalization = new Dictionary<string, Dictionary<string, string>>();

        private SettingsEntity(Connection inCon)
        {
            con = inCon;

            HtmlPage.RegisterScriptableObject("SettingsEntity", this);
        }

        private static SettingsEntity instance = null;

        /// <summary>
        /// Only the Connection passed on the first call is kept; arguments to later calls are
        /// ignored.
        /// </summary>
        public static SettingsEntity Instance(Connection con)
        {
            if (instance == null)
                instance = new SettingsEntity(con);

            return instance;
        }

        public delegate void GetLanguageFileComplete();

        /// <summary>
        /// Called when translations have been loaded or loading was skipped; it is checked only as
        /// each step ends, so assign it before starting.
        /// </summary>
        public GetLanguageFileComplete getLanguageFileComplete;

        public void RetrieveDCPSettingsKeyGuidBegin(String settingsName, String settingsType)
        {
            try
            {
                // English users skip both requests and are signalled at once; nothing is loaded
                // for "1033", so GetLabel with that language returns the caller's default.
                if(Connection.CurrentUserLanguageId != englishLanguageId)
                    HtmlPage.Window.Invoke("RetrieveDCPSettingsKeyGuid", new object[] { con.ServerUrl, settingsName, settingsType });
                else
                {
                    if (getLanguageFileComplete != null)
                        getLanguageFileComplete();
                }
            }
            catch (Exception e)
            {
                Debugger.ShowErrorMessage(e, "SettingsEntity", "RetrieveDCPSettingsKeyGuidBegin");
            }
        }

        // callback for request -----------------------------------------
        [ScriptableMember]
        public void RetrieveDCPSettingsKeyGuidComplete(String strXml)
        {
            try
            {
                //parse XML
                XDocument xd = XDocument.Parse(strXml);

                // Looks for the settings id element in the data services namespace; only the first
                // match is used.
                IEnumerable<XElement> alvoria_settings_elements = xd.Root.Descendants(XName.Get("alvoria_belmetix_settingsId", "http://schemas.microsoft.com/ado/2007/08/dataservices"));

                if (alvoria_settings_elements != null && alvoria_settings_elements.Count<XElement>() > 0 && alvoria_settings_elements.First<XElement>() != null)
                {
                    dcpSettingsId = alvoria_settings_elements.First<XElement>().Value;

                    RetrieveLanguageSettingsBegin();
                }
                else
                {
                    dcpSettingsId = String.Empty;

                    // No id found: the response is passed to Debugger.CheckXmlError, and loading
                    // finishes without translations.
                    Debugger.CheckXmlError(xd, "SettingsEntity", "RetrieveDCPSettingsKeyGuidComplete");

                    if (getLanguageFileComplete != null)
                        getLanguageFileComplete();

                }
            }
            catch (Exception e)
            {
                Debugger.ShowErrorMessage(e, "SettingsEntity", "RetrieveDCPSettingsKeyGuidComplete");
            }
        }

        private void RetrieveLanguageSettingsBegin()
        {
            try
            {
                // All three values must be non-empty; otherwise the request is skipped and
                // completion is signalled directly.
                if(!String.IsNullOrEmpty(con.ServerUrl) && !String.IsNullOrEmpty(Connection.CurrentUserLanguageId) && !String.IsNullOrEmpty(dcpSettingsId))
                    HtmlPage.Window.Invoke("RetrieveLanguageFile", new object[] { con.ServerUrl, Connection.CurrentUserLanguageId, dcpSettingsId });
                else
                {
                    if (getLanguageFileComplete != null)
                        getLanguageFileComplete();
                }
            }
            catch (Exception e)
            {
                Debugger.ShowErrorMessage(e, "SettingsEntity", "RetrieveLanguageSettingsBegin");
            }
        }

        // callback for request -----------------------------------------
        [ScriptableMember]
        public void RetrieveLanguageFileComplete(String strXml)
        {
            try
            {
                //parse XML
                XDocument xd = XDocument.Parse(strXml);

                IEnumerable<XElement> alvoria_keyValue_elements = xd.Root.Descendants(XName.Get("alvoria_KeyValue", "http://schemas.microsoft.com/ado/2007/08/dataservices"));

                if (alvoria_keyValue_elements != null && alvoria_keyValue_elements.Count<XElement>() > 0 && alvoria_keyValue_elements.First<XElement>() != null)
                {
                    // The element's text is itself an XML document, parsed a second time to reach
                    // the LabelValues rows.
                    String languageXml = alvoria_keyValue_elements.First<XElement>().Value;
                    String name = String.Empty;
                    String translation = String.Empty;

                    XDocument languangeXd = XDocument.Parse(languageXml);

                    foreach (XElement element in languangeXd.Root.Descendants(XName.Get("LabelValues", "http://tempuri.org/DSLanguage.xsd")))
                    {
                        // Names are lowercased so that GetLabel matches in any casing. A row
                        // lacking a name or value element makes Element return null, and the
                        // resulting exception stops the remaining rows and the completion call.
                        name = element.Element(XName.Get("name", "http://tempuri.org/DSLanguage.xsd")).Value.ToString().ToLower();
                        translation = element.Element(XName.Get("value", "http://tempuri.org/DSLanguage.xsd")).Value.ToString();

                        // A repeated name overwrites the earlier translation for the same language
                        // instead of throwing.
                        if (labelLocalization.ContainsKey(name))
                        {
                            if(labelLocalization[name].ContainsKey(Connection.CurrentUserLanguageId))
                                labelLocalization[name][Connection.CurrentUserLanguageId] = translation;
                            else
                                labelLocalization[name].Add(Connection.CurrentUserLanguageId, translation);

                        }
                        else
                        {
                            labelLocalization.Add(name, new Dictionary<string, string>());
                            labelLocalization[name].Add(Connection.CurrentUserLanguageId, translation);
                        }
                    }
                }
                else
                {
                    Debugger.CheckXmlError(xd, "SettingsEntity", "RetrieveLanguageFileComplete");

                }

                // Runs both after a successful load and when no key-value element was found.
                if(getLanguageFileComplete != null)
                    getLanguageFileComplete();
            }
            catch (Exception e)
            {
                Debugger.ShowErrorMessage(e, "SettingsEntity", "RetrieveLanguageFileComplete");
            }
        }

        /// <summary>
        /// Returns inDefault when the lowercased name or the language has no entry; the
        /// KeyNotFoundException, or the exception from a null name, is swallowed by the empty
        /// catch. After the load above, ("1031", "SAVE", "Save") returns "Speichern", while
        /// ("1033", "SAVE", "Save") returns "Save".
        /// </summary>
        public String GetLabel(String inUserLcid, String inLabelName, String inDefault)
        {
            String result = inDefault;

            try
            {
                result = labelLocalization[inLabelName.ToLower()][inUserLcid];
            }
            catch
            {

            }

            return result;
        }
    }
}
