/*
 * Holds the settings controller's collection properties and a nested generic Setting type that
 * wraps one named configuration value. A Setting reads its value through
 * AppContext.Instance.ConfigurationFileHelpers with a caller-supplied default. It keeps a baseline
 * in InitialValue and writes back only when HasChanged reports a difference from that baseline.
 * XmlDocument values are compared by lowercased OuterXml, and their baseline is a separate
 * document. Name must be set before saving or deleting, and SetUnchanged moves the baseline to the
 * current value.
 */
using System;
using System.Collections.Generic;
using DocumentsCorePackServerConfig.Classes;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using ALVORIA.CrmDataProvider;
using ALVORIA.ConfigurationManagement;
using Telerik.WinControls;
using Microsoft.Xrm.Sdk;

namespace DocumentsCorePackServerConfig.Controller
{
    public partial class SettingsController
    {
        private static Object lockObject = new object();
        private static SettingsController instance = null;

        /// <summary>
        /// The properties are read-only, so callers cannot assign a different collection through
        /// them.
        /// </summary>
        public AdvancedList<string> SpsNewFolderForEntitiesNotSelected { get { return spsNewFolderForEntitiesNotSelected; } }
        public AdvancedList<EntitySubfolderSetting> SubFolderSettings { get { return subFolderSettings; } }
        public AdvancedList<KeyValuePair<string, AdvancedButtonSettings2>> AdvancedButtonSettings { get { return advancedButtonSettings; } }

        public AdvancedDictionary<string, ListLocation> SpsFolderEntitySpecificFolders { get { return spsFolderEntitySpecificFolders; } }
        public AdvancedDictionary<string, EntitySpecificSiteConfigurationHelper> SpsSitesEntitySpecificConfiguration { get { return spsSitesEntitySpecificConfig; } }
        public AdvancedDictionary<string, string> SpsSitesRelations { get { return spsSitesRelations; } }
        public AdvancedDictionary<string, string> SpsSitesEntityName { get { return spsSitesEntityName; } }

        public AdvancedDictionary<string, string> FxEntitySpecificFolders { get { return fxEntitySpecificFolders; } }
        public AdvancedDictionary<Guid, string> FxBusinessUnitSpecificFolders { get { return fxBusinessUnitSpecificFolders; } }
        public AdvancedDictionary<string, string> FolderDisplayAttribute { get { return folderDisplayAttribute; } }
        public AdvancedDictionary<string, string> DocumentSummaryDisplayAttribute { get { return documentSummaryDisplayAttribute; } }
        public AdvancedDictionary<string, XmlDocument> DocumentSummarySettings { get { return documentSummarySettings; } }                

        /// <summary>
        /// Parses to Major 2013 and Minor 9, with Build and Revision left at -1. The field is
        /// public, static and not readonly.
        /// </summary>
        public static System.Version RequiredSolutionVersion = new System.Version("2013.9");

        /// <summary>
        /// Value is the current value and InitialValue is the baseline it is compared against.
        /// </summary>
        private class Setting<T1>
        {
            public string Name { get; set; }
            public T1 Value { get; set; }
            public T1 InitialValue { get; set; }

            public bool HasChanged
            {
                get
                {
                    if (this.Value is System.Xml.XmlDocument && this.InitialValue is System.Xml.XmlDocument)
                    {
                        if ((this.Value == null) !=
                            (this.InitialValue == null))
                            return true;

                        // The comparison ignores case across the whole markup, so "<A x='1'/>" and
                        // "<a X='1'/>" count as unchanged.
                        return (!(this.Value as System.Xml.XmlDocument).OuterXml.ToLower().
                                         Equals(
                                         (this.InitialValue as System.Xml.XmlDocument).OuterXml.ToLower()));
                    }
                    // Two nulls are equal. A null Value beside a set InitialValue is a change.
                    if (this.Value == null)
                        return this.InitialValue != null;
                    // This uses T1's Equals. For strings the comparison is case-sensitive, so
                    // "abc" against "ABC" is a change, unlike the XML branch.
                    return !this.Value.Equals(this.InitialValue);
                }
            }

            public Setting(string name)
            {
                this.Name = name;
            }
            /// <summary>
            /// This constructor leaves Name null, so Name must be assigned before SaveValue or
            /// DeleteValue, or they throw.
            /// </summary>
            public Setting()
            {
            }

            public bool ReadBoolValue(bool defaultValue)
            {
                if (DebugFlags.IsEnabled())
                    ManagedConnection.Instance.DebugMsg("ReadBoolValue " + this.Name);

                // The default is passed as lowercase "true" or "false". Convert.ToBoolean throws
                // FormatException if the stored text is not a boolean word.
                return System.Convert.ToBoolean(AppContext.Instance.ConfigurationFileHelpers.GetValue(this.Name, defaultValue.ToString().ToLower(), false, false));
            }

            public string ReadStringValue(string defaultValue)
            {
                return ReadStringValue(defaultValue, false);
            }

            /// <summary>
            /// The same GetValue call as ReadBoolValue, with the caller's flag passed as the last
            /// argument.
            /// </summary>
            public string ReadStringValue(string defaultValue, bool searchForSplitValues)
            {
                if (DebugFlags.IsEnabled())
                    ManagedConnection.Instance.DebugMsg("ReadStringValue " + this.Name);

                return AppContext.Instance.ConfigurationFileHelpers.GetValue(this.Name, defaultValue, false, searchForSplitValues);
            }

            public void SaveValue()
            {
                if (DebugFlags.IsEnabled())
                    ManagedConnection.Instance.DebugMsg("SaveValue " + this.Name);

                // The check runs before the change test, so even an unchanged setting throws when
                // it has no Name.
                if (string.IsNullOrEmpty(this.Name))
                    throw new Exception("Name Property not set. Could not save value");

                if (this.HasChanged)
                {
                    if (DebugFlags.IsEnabled())
                        ManagedConnection.Instance.DebugMsg("SaveValue value changed");

                    // The value is stored as its ToString() text, a null value as "". An
                    // unchanged setting causes no write.
                    AppContext.Instance.ConfigurationFileHelpers.SetValue(this.Name, Convert.ToString(this.Value));
                }
            }         
            
            /// <summary>
            /// Change detection still compares Value with InitialValue. If they are equal,
            /// customValue is not written, whatever it holds.
            /// </summary>
            public void SaveValue(string customValue)
            {
                if (DebugFlags.IsEnabled())
                    ManagedConnection.Instance.DebugMsg("SaveValue custom value " + this.Name);

                if (string.IsNullOrEmpty(this.Name))
                    throw new Exception("Name Property not set. Could not save value");

                if (this.HasChanged)
                {
                    if (DebugFlags.IsEnabled())
                        ManagedConnection.Instance.DebugMsg("SaveValue custom value changed");

                    AppContext.Instance.ConfigurationFileHelpers.SetValue(this.Name, customValue);
                }
            }

            /// <summary>
            /// The stored entry is removed unconditionally. Value and InitialValue are left as they
            /// are, so HasChanged is unaffected.
            /// </summary>
            public void DeleteValue()
            {
                if (DebugFlags.IsEnabled())
                    ManagedConnection.Instance.DebugMsg("DeleteValue " + this.Name);

                if (string.IsNullOrEmpty(this.Name))
                    throw new Exception("Name Property not set. Could not delete value");

                AppContext.Instance.ConfigurationFileHelpers.DeleteValue(this.Name);
            }

            /// <summary>
            /// After this call HasChanged reports false until Value differs from the new baseline.
            /// </summary>
            protected void SetUnchanged()
            {
                if (DebugFlags.IsEnabled())
                    ManagedConnection.Instance.DebugMsg("SetUnchanged " + this.Name);

                if (this.Value is System.Xml.XmlDocument)
                {

                    // Builds a new, empty instance of T1 through its parameterless constructor.
                    // The baseline is then a separate document, so later edits inside Value's
                    // document still show up in HasChanged.
                    this.InitialValue = (T1)typeof(T1).GetConstructor(System.Type.EmptyTypes).Invoke(null);
                    // An empty document has an empty OuterXml, and LoadXml would reject it, so the
                    // baseline then stays empty.
                    if (!string.IsNullOrEmpty((this.Value as System.Xml.XmlDocument).OuterXml))
                        (this.InitialValue as System.Xml.XmlDocument).LoadXml((this.Value as System.Xml.XmlDocument).OuterXml);
                }
                else
                {
                    // For types other than XmlDocument the baseline is simply the current value
                    // itself.
                    this.InitialValue = this.Value;
                }
            }
        }
    }
}
