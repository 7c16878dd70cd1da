using System.Windows.Forms;

namespace DocumentsCorePackServerConfig.Classes
{
    /// <summary>
    /// Messages the controller shows while it works, often on another thread: a form that
    /// handles the requests shows them on its own thread; without one, a plain message box does.
    /// </summary>
    public static class MessageDialogs
    {
        public delegate DialogResult RequestHandler(MessageDialogRequest request);

        private static RequestHandler handlers;

        public class MessageDialogRequest
        {
            public MessageDialogRequest(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                Text = text;
                Caption = caption;
                Buttons = buttons;
                Icon = icon;
            }

            public string Text { get; private set; }
            public string Caption { get; private set; }
            public MessageBoxButtons Buttons { get; private set; }
            public MessageBoxIcon Icon { get; private set; }
        }

        public static void AddRequestHandler(RequestHandler handler)
        {
            handlers += handler;
        }

        public static void RemoveRequestHandler(RequestHandler handler)
        {
            handlers -= handler;
        }

        public static DialogResult Show(MessageDialogRequest request)
        {
            RequestHandler handler = handlers;
            if (handler != null)
            {
                return handler(request);
            }
            return MessageBox.Show(request.Text, request.Caption, request.Buttons, request.Icon);
        }
    }
}
