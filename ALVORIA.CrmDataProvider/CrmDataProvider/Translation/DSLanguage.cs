using System.Data;

namespace CrmDataProvider.Translation
{
    /// <summary>
    /// The labels of one language, as a language file holds them: table LabelValues with the
    /// columns name and value, in the namespace http://tempuri.org/DSLanguage.xsd.
    /// </summary>
    public class DSLanguage : DataSet
    {
        public DSLanguage()
        {
            DataSetName = "DSLanguage";
            Namespace = "http://tempuri.org/DSLanguage.xsd";
            DataTable labels = Tables.Add("LabelValues");
            labels.Columns.Add("name");
            labels.Columns.Add("value");
        }
    }
}
