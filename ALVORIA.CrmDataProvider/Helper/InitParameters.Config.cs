using System;

namespace ALVORIA.CrmDataProvider.Helper
{
    public partial class InitParameters
    {
        /// <summary>
        /// How the CRM server is reached; the stand-in and an on-premise server alike are OnPremise.
        /// </summary>
        public ConnectionTypeKind.CrmConnectionType CrmConnectionType { get; set; }
    }
}
