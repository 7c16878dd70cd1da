/*
 * A Windows Forms tree node that also stores a site URL and two flags: whether subfolders were
 * already read, and whether reading them succeeded; the class only keeps these values.
 */
namespace DocumentsCorePackServerConfig.Classes
{
	using System.Windows.Forms;

	internal class SharePointSiteTreeNode : TreeNode
	{
		private bool couldReadSubfolders = false;
		private bool foldersAlreadyRead = false;
		public bool FoldersAlreadyRead
		{
			get { return foldersAlreadyRead; }
			set { foldersAlreadyRead = value; }
		}
		private string siteUrl = string.Empty;
		public string SiteUrl
		{
			get
			{
				return siteUrl;
			}
			set
			{
				siteUrl = value;
			}
		}

		public bool CouldReadSubfolders
		{
			get
			{
				return couldReadSubfolders;
			}
			set
			{
				couldReadSubfolders = value;
			}
		}


	}
}
