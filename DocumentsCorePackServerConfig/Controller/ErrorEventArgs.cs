namespace DocumentsCorePackServerConfig.Controller
{
    using System;

    /// <summary>
    /// Why loading or saving the settings failed.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }
    }
}
