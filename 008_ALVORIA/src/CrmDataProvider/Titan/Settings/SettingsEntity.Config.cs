namespace ALVORIA.CrmDataProvider.Titan.Settings
{
    public partial class SettingsEntity
    {
        /// <summary>
        /// A value the programs keep for themselves (e.g. the state of a cache), in the same store.
        /// </summary>
        public string GetTempValue(string inKey, string inDefault)
        {
            return GetValue(inKey, inDefault);
        }
    }
}
