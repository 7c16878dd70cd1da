using System;

namespace DocumentsCorePackServerConfig.Controller
{
    /// <summary>
    /// A step of loading or saving, and whether the progress bar moves on with it.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(string message, bool moveProgressBar)
        {
            this.Message = message;
            this.MoveProgressBar = moveProgressBar;
        }

        public string Message { get; private set; }
        public bool MoveProgressBar { get; private set; }
    }

    /// <summary>
    /// The list of settings a save still needs, as one message.
    /// </summary>
    public class ListErrorEventArgs : ErrorEventArgs
    {
        public ListErrorEventArgs(string message) : base(message)
        {
        }
    }
}
