namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// An entry of a combo box: the text it shows and the value it stands for.
    /// </summary>
    public class ComboBoxItem
    {
        public ComboBoxItem(string displayName, string dataValue)
        {
            DisplayName = displayName;
            DataValue = dataValue;
        }

        public string DisplayName { get; set; }

        public string DataValue { get; set; }

        public object Tag { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
