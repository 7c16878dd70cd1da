/*
 * Holds per-request debug data: a settable log file counter, a message buffer and a request ID
 * made once per instance, each reachable both as a public field and through a property.
 */
using System;
using System.Text;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    public class DebugDataExtensionBase : IDebugDataExtensionBase
    {
        public int logfilecounter;

        public StringBuilder debugmessage = new StringBuilder();

        public Guid localRequestID = Guid.NewGuid();

        public int LogFileCounter
        {
            get { return logfilecounter; }
            set { logfilecounter = value; }
        }

        public StringBuilder DebugMessage
        {
            get { return debugmessage; }
        }

        public Guid LocalRequestID
        {
            get { return localRequestID; }
        }
    }
}
