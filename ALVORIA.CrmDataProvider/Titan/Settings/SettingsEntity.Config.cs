namespace ALVORIA.CrmDataProvider.Titan.Settings
{
    public partial class SettingsEntity
    {
        /// <summary>
        /// A value the programs keep for themselves (e.g. the state of a cache), in the same store;
        /// read afresh from CRM, as another SettingsEntity may have written it.
        /// </summary>
        public string GetTempValue(string inKey, string inDefault)
        {
            Refresh();
            return GetValue(inKey, inDefault);
        }
    }
}
