using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace ALVORIA.CrmDataProvider.Forms
{
    /// <summary>
    /// The labels of the product's ribbon buttons: for each button id pattern (e.g.
    /// "belmetix.dcp.form.printinword.*") what the button is and the label it shows, edited in a
    /// grid. The labels are kept as XML (&lt;labels&gt;&lt;button id title label/&gt;...); a copy
    /// is kept in memory and handed to the Document the save writes, and the state when last marked
    /// unchanged tells whether they changed.
    /// </summary>
    public class FrmRibbonRessourceEditor : Form
    {
        private XmlDocument labels = NewDocument();
        private string memoryXml;
        private string unchangedXml;
        private readonly DataGridView grid = new DataGridView();

        public FrmRibbonRessourceEditor()
        {
            Text = "Ribbon labels";
            Width = 520;
            Height = 300;
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.Columns.Add("title", "Button");
            grid.Columns.Add("label", "Label");
            grid.Columns[0].ReadOnly = true;
            Button ok = new Button();
            ok.Text = "OK";
            ok.Dock = DockStyle.Bottom;
            ok.Click += delegate
            {
                foreach (DataGridViewRow row in grid.Rows)
                {
                    ((XmlElement)row.Tag).SetAttribute("label", row.Cells[1].Value as string ?? string.Empty);
                }
                SaveXmlToMemory();
                LoadXmlIntoController();
                DialogResult = DialogResult.OK;
            };
            Controls.Add(grid);
            Controls.Add(ok);
            unchangedXml = labels.OuterXml;
        }

        private static XmlDocument NewDocument()
        {
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateElement("labels"));
            return document;
        }

        /// <summary>
        /// Does it know any button.
        /// </summary>
        public bool HasId()
        {
            return labels.DocumentElement.HasChildNodes;
        }

        /// <summary>
        /// Makes a button known with its present label; knowing it is no change of the labels.
        /// </summary>
        public void AddButtonId(string title, string label, string idPattern)
        {
            Add(title, label, idPattern);
            SetUnchanged();
        }

        private void Add(string title, string label, string idPattern)
        {
            XmlElement button = labels.CreateElement("button");
            button.SetAttribute("id", idPattern);
            button.SetAttribute("title", title);
            button.SetAttribute("label", label);
            labels.DocumentElement.AppendChild(button);
            FillGrid();
        }

        /// <summary>
        /// The labels of the buttons, by id pattern.
        /// </summary>
        public Dictionary<string, string> Labels
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                foreach (XmlElement button in labels.DocumentElement.ChildNodes)
                {
                    result[button.GetAttribute("id")] = button.GetAttribute("label");
                }
                return result;
            }
        }

        /// <summary>
        /// Drops the entries without an id pattern.
        /// </summary>
        public void RemoveInvalidItems()
        {
            foreach (XmlElement button in new List<XmlElement>(Buttons()))
            {
                if (string.IsNullOrEmpty(button.GetAttribute("id")))
                {
                    labels.DocumentElement.RemoveChild(button);
                }
            }
            FillGrid();
        }

        /// <summary>
        /// Sets each label of the dictionary (id pattern to label), adding the buttons it does not know.
        /// </summary>
        public void AddOrReplaceLabels(Dictionary<string, string> newLabels)
        {
            foreach (KeyValuePair<string, string> pair in newLabels)
            {
                XmlElement button = Find(pair.Key);
                if (button == null)
                {
                    Add(pair.Key, pair.Value, pair.Key);
                }
                else
                {
                    button.SetAttribute("label", pair.Value);
                }
            }
            FillGrid();
        }

        /// <summary>
        /// Keeps the labels as they are now in memory.
        /// </summary>
        public void SaveXmlToMemory()
        {
            memoryXml = labels.OuterXml;
        }

        /// <summary>
        /// Takes the labels kept in memory back into the editor, and hands them to the ribbon
        /// label document that the save writes into the buttons.
        /// </summary>
        public void LoadXmlIntoController()
        {
            if (memoryXml != null)
            {
                labels.LoadXml(memoryXml);
                FillGrid();
                Document.SetLabels(Labels);
            }
        }

        /// <summary>
        /// Goes back to the labels kept in memory; false where none were kept, i.e. the labels are
        /// not customized.
        /// </summary>
        public bool LoadOriginalXmlReaderIntoTempReader()
        {
            if (memoryXml == null)
            {
                return false;
            }
            LoadXmlIntoController();
            return true;
        }

        public bool HasChanged
        {
            get { return labels.OuterXml != unchangedXml; }
        }

        public void SetUnchanged()
        {
            unchangedXml = labels.OuterXml;
        }

        private IEnumerable<XmlElement> Buttons()
        {
            foreach (XmlElement button in labels.DocumentElement.ChildNodes)
            {
                yield return button;
            }
        }

        private XmlElement Find(string idPattern)
        {
            foreach (XmlElement button in Buttons())
            {
                if (button.GetAttribute("id") == idPattern)
                {
                    return button;
                }
            }
            return null;
        }

        private void FillGrid()
        {
            grid.Rows.Clear();
            foreach (XmlElement button in Buttons())
            {
                int row = grid.Rows.Add(button.GetAttribute("title"), button.GetAttribute("label"));
                grid.Rows[row].Tag = button;
            }
        }
    }
}
