/*
 * A tree node that stores a site name plus two flags, both false at first, that track whether this
 * node's subfolders could be read and whether they were already read.
 */
using System.Windows.Forms;
namespace DocumentsCorePackServerConfig.Classes
{
    class SharePointTreeNode : TreeNode
    {
        public string SiteName { get { return this.siteName; } set { this.siteName = value; } }
        private string siteName = string.Empty;
        public bool CouldReadSubfolders { get { return this.couldReadSubfolders; } set { this.couldReadSubfolders = value; } }
        private bool couldReadSubfolders = false;
        public bool FoldersAlreadyRead { get { return this.foldersAlreadyRead; } set { this.foldersAlreadyRead = value; } }
        private bool foldersAlreadyRead = false;
    }
}
