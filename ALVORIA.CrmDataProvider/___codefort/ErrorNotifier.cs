using System;

namespace ___codefort {
    /// <summary>
    /// Error handling class.
    /// </summary>
    public class ErrorNotifier {
        public delegate void ErrorOccuredDelegate(Exception ex);
        /// <summary>
        /// Static, so one handler is shared by every ErrorNotifier instance.
        /// </summary>
        static ErrorOccuredDelegate errorOccurred;
    }
}
