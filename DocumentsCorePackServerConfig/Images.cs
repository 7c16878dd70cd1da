using System.Drawing;

namespace DocumentsCorePackServerConfig
{
    /// <summary>
    /// The pictures of the forms, embedded from the project's Images folder.
    /// </summary>
    internal static class Images
    {
        internal static Bitmap less_24 { get { return Load("less_24.png"); } }

        internal static Bitmap document_close_16 { get { return Load("document_close_16.png"); } }

        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Images).Assembly.GetManifestResourceStream("DocumentsCorePackServerConfig.Images." + name));
        }
    }
}
