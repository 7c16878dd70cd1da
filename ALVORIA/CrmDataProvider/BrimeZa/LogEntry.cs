using System;
using System.Collections.Generic;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// A single log entry with its columns.
    /// </summary>
    public partial class LogEntry
    {
        /// <summary>
        /// The debug event Attribute ID within LogEntry.Attribute.. collection: Used to assign tags and conveniently read tags back as instances 
        /// from the Attribute-Array instead of maintaining and persisting insytance member fields.
        /// </summary>
        public enum eColumn
        {
            /// <summary>
            /// The time stamp
            /// </summary>
            TimeStamp = 0,

            /// <summary>
            /// Type of the message.
            /// </summary>
            /// <example>Information, Exception, StartBlock, EndBlock, Error</example>
            MessageType = 1,

            /// <summary>
            /// The method name
            /// </summary>
            MethodName = 2,

            /// <summary>
            /// The message
            /// </summary>
            Message = 3,

            /// <summary>
            /// The thread name and ID
            /// </summary>
            ThreadNameAndID = 4,

            /// <summary>
            /// The legacy column invokes
            /// </summary>
            LegacyColumnInvokes = 5,

            /// <summary>
            /// The method instance ID
            /// </summary>
            MethodInstanceID = 6,

            /// <summary>
            /// The calling assembly
            /// </summary>
            CallingAssembly = 7,

            /// <summary>
            /// The EOL identifier
            /// </summary>
            EOLIdentifier = 99
        }

        private string indent;
        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>The tag.</value>
        public Object Tag { get; set; }

        #region private System.Collections.Generic.Dictionary<eColumn, Object> lineData = new System.Collections.Generic.Dictionary<eColumn, Object>();

        /// <summary>
        /// The column values
        /// </summary>
        private System.Collections.Generic.Dictionary<eColumn, Object> lineData = new System.Collections.Generic.Dictionary<eColumn, Object>();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEntry"/> class.
        /// </summary>
        private LogEntry()
        {
            // Every column is added up front, so the indexer in New only replaces values and never
            // throws for a missing key.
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
        /// Creates a new LogEntry object.
        /// </summary>
        /// <param name="inType">Type of the in.</param>
        /// <param name="inIndent">The in indent.</param>
        /// <param name="instanceID">The instance ID.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="callingAssembly">The calling assembly.</param>
        /// <param name="inTag">The in tag.</param>
        /// <returns>LogEntry.</returns>
        internal static LogEntry New(Logger.eMsgType inType, string inIndent, string instanceID, string methodName, string callingAssembly, object inTag = null)
        {
            LogEntry newObject = new LogEntry();
            newObject.Attribute[eColumn.TimeStamp] = DateTime.Now;
            // Padding to 12 characters keeps the type column aligned, for example "Information_"
            // and "Error_______".
            newObject.Attribute[eColumn.MessageType] = inType.ToString().PadRight(12, '_');
            newObject.Attribute[eColumn.MethodName] = methodName;
            newObject.Attribute[eColumn.Message] = "";
            // Name is null on unnamed threads, which gives ";<id>".
            newObject.Attribute[eColumn.ThreadNameAndID] = System.Threading.Thread.CurrentThread.Name + ";" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString();
            newObject.Attribute[eColumn.LegacyColumnInvokes] = "unusedOnnewDebug";
            // The same instance ID appears on all entries written by one debugger, so one method
            // call can be followed across interleaved threads.
            newObject.Attribute[eColumn.MethodInstanceID] = instanceID + "_" + methodName;
            newObject.Attribute[eColumn.CallingAssembly] = callingAssembly;
            newObject.Attribute[eColumn.EOLIdentifier] = "~EOL~";
            newObject.indent = "";
            newObject.Tag = inTag;

            return newObject;
        }

         

        /// <summary>
        /// Gets the name of the method.
        /// </summary>
        /// <value>The name of the method.</value>
        public string MethodName
        {
            get
            {
                // Throws NullReferenceException if the entry was created with a null method name.
                return Attribute[eColumn.MethodName].ToString();
            }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            set
            {
                if (value != null)
                {
                    // Messages are stored trimmed; null is stored as an empty string so that
                    // ToString never dereferences null.
                    Attribute[eColumn.Message] = value.Trim();
                }
                else
                {
                    Attribute[eColumn.Message] = String.Empty;
                }
            }
            get
            {
                return Attribute[eColumn.Message].ToString().Trim();
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Pipe-separated columns in eColumn order, ending with "~EOL~". Pipes inside a message
            // are not escaped.
            string line = ((DateTime)Attribute[eColumn.TimeStamp]).ToString("yyyy-MM-dd HH:mm:ss:fff");
            line += "|";
            line += Attribute[eColumn.MessageType].ToString();
            line += "|";
            line += Attribute[eColumn.MethodName].ToString();
            line += "|";
            line += Attribute[eColumn.Message].ToString();
            line += "|";
            line += Attribute[eColumn.ThreadNameAndID].ToString();
            line += "|";
            line += Attribute[eColumn.LegacyColumnInvokes].ToString();
            line += "|";
            line += Attribute[eColumn.MethodInstanceID].ToString();
            line += "|";
            line += Attribute[eColumn.CallingAssembly].ToString();
            line += "|";
            line += Attribute[eColumn.EOLIdentifier].ToString();

            return line;
        }
    }
}
