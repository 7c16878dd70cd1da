using System;
using System.Reflection;
using System.Windows.Forms;

namespace DocumentsCorePackServerConfig.Classes
{
    /// <summary>
    /// Lets a folder dialog start at a shell folder that Environment.SpecialFolder does not name,
    /// e.g. the network. Only Windows has such folders; elsewhere the dialog keeps its root.
    /// </summary>
    public static class FolderBrowserDialogEx
    {
        /// <summary>
        /// Shell folder ids (CSIDL).
        /// </summary>
        public enum CsIdl
        {
            Network = 0x12
        }

        public static void SetRootFolder(FolderBrowserDialog dialog, CsIdl folder)
        {
            FieldInfo rootFolder = typeof(FolderBrowserDialog).GetField("rootFolder", BindingFlags.NonPublic | BindingFlags.Instance);
            if (rootFolder != null && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                rootFolder.SetValue(dialog, (Environment.SpecialFolder)folder);
            }
        }
    }
}
