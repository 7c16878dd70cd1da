using System.Collections.Generic;

namespace ALVORIA.CrmDataProvider.Forms
{
    public static partial class Document
    {
        /// <summary>
        /// Takes the labels of the ribbon label editor (by id pattern); changed where they differ.
        /// </summary>
        internal static void SetLabels(Dictionary<string, string> inLabels)
        {
            foreach (KeyValuePair<string, string> label in inLabels)
            {
                string current;
                if (!labels.TryGetValue(label.Key, out current) || current != label.Value)
                {
                    labels[label.Key] = label.Value;
                    changed = true;
                }
            }
        }
    }
}
