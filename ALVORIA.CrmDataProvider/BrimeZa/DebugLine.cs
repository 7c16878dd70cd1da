/*
 * Builds one pipe-separated debug log record. The factory New fills every column, keyed by
 * eColumn, in a dictionary that the private constructor has already seeded. The typed properties
 * read those columns back as text. ToString joins them in a fixed order that ends with an
 * end-of-line marker. Only the Message setter changes a column after creation, and it adds the
 * indent stored by New in front of each new text.
 */
namespace ALVORIA.CrmDataProvider.BrimeZa
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Debugging functions
    /// </summary>
    public class DebugLine
    {
        /// <summary>
        /// The definiton of the debug file structure
        /// </summary>
        public enum eColumn : int
        {
            /// <summary>
            /// These numbers key the dictionary only; ToString writes the columns in its own fixed
            /// sequence, so renumbering a member does not move its column in the output.
            /// </summary>
            TimeStamp = 00,
            MessageType = 01,
            MethodName = 02,
            Message = 03,
            ThreadNameAndID = 04,
            LegacyColumnInvokes = 05,
            MethodInstanceID = 06,
            CallingAssembly = 07,
            EOLIdentifier = 99
        }

        /// <summary>
        /// Every key is added with null in the constructor, so the indexer writes in New replace
        /// values instead of adding them, and the getters never hit a missing key.
        /// </summary>
        private Dictionary<eColumn, object> lineData = new Dictionary<eColumn, object>();

        public object Tag { get; set; }

        /// <summary>
        /// Being private, this constructor forces callers through New, which guarantees that every
        /// column gets a value before the line is used.
        /// </summary>
        private DebugLine()
        {
            lineData.Add(eColumn.TimeStamp, null);
            lineData.Add(eColumn.MessageType, null);
            lineData.Add(eColumn.MethodName, null);
            lineData.Add(eColumn.Message, null);
            lineData.Add(eColumn.ThreadNameAndID, null);
            lineData.Add(eColumn.LegacyColumnInvokes, null);
            lineData.Add(eColumn.MethodInstanceID, null);
            lineData.Add(eColumn.CallingAssembly, null);
            lineData.Add(eColumn.EOLIdentifier, null);
        }

        /// <summary>
        /// Kept apart from the Message column so that each later Message assignment can start again
        /// from the bare indent.
        /// </summary>
        private string indent; // Store default Indent for .Message-Access.

        /// <summary>
        /// A null thread name concatenates as empty, so an unnamed thread with id 7 gives ";7". The
        /// type name is padded with underscores to 12 characters, so a type named Info becomes
        /// "Info________"; longer names are kept whole, not cut.
        /// </summary>
        static internal DebugLine New(Debugger.eMsgType inType, string inIndent, string instanceID, string methodName, string callingAssembly, object inTag=null)
        {
            DebugLine dbgLine;

            dbgLine = new DebugLine();

            dbgLine.Attribute[eColumn.TimeStamp] = DateTime.Now;
            dbgLine.Attribute[eColumn.MessageType] = inType.ToString().PadRight(12, '_');
            dbgLine.Attribute[eColumn.MethodName] = methodName;
            // The message column starts as the indent alone, so a line whose Message is never set
            // still prints the indent.
            dbgLine.Attribute[eColumn.Message] = inIndent;
            dbgLine.Attribute[eColumn.ThreadNameAndID] = System.Threading.Thread.CurrentThread.Name + ";" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString();
            dbgLine.Attribute[eColumn.LegacyColumnInvokes] = "unusedOnnewDebug";
            // Joins the instance id and method name, so "42" and "Load" give "42_Load"; a null
            // part concatenates as empty.
            dbgLine.Attribute[eColumn.MethodInstanceID] = instanceID + "_" + methodName;
            dbgLine.Attribute[eColumn.CallingAssembly] = callingAssembly;
            dbgLine.Attribute[eColumn.EOLIdentifier] = "~EOL~";

            dbgLine.indent = inIndent;
            dbgLine.Tag = inTag;
            return dbgLine;
        }


        /// <summary>
        /// Gets or sets the attribute.
        /// </summary>
        /// <value>The attribute.</value>
        public Dictionary<eColumn, object> Attribute
        {
            get
            {
                return this.lineData;
            }
        }

        /// <summary>
        /// Gets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        public DateTime TimeStamp
        {
            get
            {
                // The cast throws InvalidCastException if the TimeStamp column has been replaced
                // through Attribute with something that is not a DateTime.
                return (DateTime)this.Attribute[eColumn.TimeStamp];
            }
        }

        /// <summary>
        /// Gets the type of the message.
        /// </summary>
        /// <value>The type of the message.</value>
        public string MessageType
        {
            get
            {
                return this.Attribute[eColumn.MessageType].ToString();
            }
        }

        /// <summary>
        /// Gets the name of the method.
        /// </summary>
        /// <value>The name of the method.</value>
        public string MethodName
        {
            get
            {
                // ToString on a null column throws NullReferenceException, so a null methodName
                // passed to New surfaces here, not at creation.
                return this.Attribute[eColumn.MethodName].ToString();
            }
        }

        public string CallingAssembly
        {
            get
            {
                // A null callingAssembly passed to New throws NullReferenceException here.
                return this.Attribute[eColumn.CallingAssembly].ToString();
            }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get
            {
                return this.Attribute[eColumn.Message].ToString();
            }
            set
            {
                // Each assignment replaces the whole column with indent plus value, so indent "  "
                // and value "x" give "  x", and repeated sets never stack the indent.
                this.Attribute[eColumn.Message] = indent + value;
            }
        }

        /// <summary>
        /// Gets the name of the thread and ID.
        /// </summary>
        /// <value>The name of the thread and ID.</value>
        public string ThreadNameAndID
        {
            get
            {
                return this.Attribute[eColumn.ThreadNameAndID].ToString();
            }
        }

        /// <summary>
        /// Gets the legacy column invokes.
        /// </summary>
        /// <value>The legacy column invokes.</value>
        public string LegacyColumnInvokes
        {
            get
            {
                return this.Attribute[eColumn.LegacyColumnInvokes].ToString();
            }
        }

        /// <summary>
        /// Gets the method instance ID.
        /// </summary>
        /// <value>The method instance ID.</value>
        public string MethodInstanceID
        { 
            get 
            {
                return this.Attribute[eColumn.MethodInstanceID].ToString();
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The milliseconds follow a colon, not a dot, and use three digits; 5 ms after a
            // second prints as ":005".
            string result = ((DateTime)this.Attribute[eColumn.TimeStamp]).ToString("yyyy-MM-dd HH:mm:ss:fff");
            result = result + "|";
            result = result + this.Attribute[eColumn.MessageType].ToString();
            result = result + "|";
            result = result + this.Attribute[eColumn.MethodName].ToString();
            result = result + "|";
            result = result + this.Attribute[eColumn.Message].ToString();
            result = result + "|";
            result = result + this.Attribute[eColumn.ThreadNameAndID].ToString();
            result = result + "|";
            result = result + this.Attribute[eColumn.LegacyColumnInvokes].ToString();
            result = result + "|";
            result = result + this.Attribute[eColumn.MethodInstanceID].ToString();
            result = result + "|";
            result = result + this.Attribute[eColumn.CallingAssembly].ToString();
            result = result + "|";
            // Any column that is still null makes this concatenation throw, so the full line needs
            // every column set by New.
            result = result + this.Attribute[eColumn.EOLIdentifier].ToString();

            return result;
        }
    }
}
