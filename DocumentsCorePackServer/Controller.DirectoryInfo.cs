using ALVORIA.CrmDataProvider;

namespace DocumentsCorePackServer
{
    public partial class Controller
    {
        /// <summary>
        /// The document folders of the session's organization's records (FileExplorer, SharepointLink).
        /// </summary>
        public ALVORIA.CrmDataProvider.DirectoryInfo DirectoryInfo
        {
            get
            {
                ManagedConnection connection = ManagedConnection;
                return new ALVORIA.CrmDataProvider.DirectoryInfo(ref connection);
            }
        }
    }
}
