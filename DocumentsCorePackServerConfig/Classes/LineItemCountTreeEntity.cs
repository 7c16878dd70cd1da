/*
 * Holds an entity's logical name, display name and selected flag. Three constructors set none, two
 * or all three of them, and ToString joins the display name with the flag.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace DocumentsCorePackServerConfig.Classes
{
    class LineItemCountTreeEntity
    {

        /// <summary>
        /// Leaves both names null and IsSelected false until the properties are set.
        /// </summary>
        public LineItemCountTreeEntity()
        {

        }

        public LineItemCountTreeEntity(string entityName,string displayName)
        {
            this.entityName = entityName;
            this.displayName = displayName;
        }
        public LineItemCountTreeEntity(string entityName, string displayName,bool isSelected)
        {
            this.entityName = entityName;
            this.displayName = displayName;
            this.isSelected = isSelected;
        }


        string entityName;
        public string EntityName
        {
            get { return entityName; }
            set { entityName = value; }
        }

        string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }

        /// <summary>
        /// Example: DisplayName "Account" with isSelected true gives "Account / Selected: True";
        /// with DisplayName null and the flag false the result is " / Selected: False", since
        /// concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            return this.DisplayName + " / Selected: " + isSelected.ToString();
        }


    }
}
