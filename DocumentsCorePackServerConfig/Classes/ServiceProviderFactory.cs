namespace DocumentsCorePackServerConfig.Classes
{
    using System;
    using AppContext = DocumentsCorePackServerConfig.AppContext;

    /// <summary>
    /// Where the installation keeps its data in the registry, and the services the tool hands to
    /// the CRM service session.
    /// </summary>
    internal static class ServiceProviderFactory
    {
        /// <summary>
        /// The key under HKEY_LOCAL_MACHINE whose value "path" names the installation folder.
        /// </summary>
        public static string GetRegistryKeyPath()
        {
            return @"SOFTWARE\ALVORIA\DocumentsCorePackServer";
        }

        /// <summary>
        /// Gives the tool's CRM connection to whoever asks for a ManagedConnection.
        /// </summary>
        public static IServiceProvider Create()
        {
            return new ConnectionProvider();
        }

        private class ConnectionProvider : IServiceProvider
        {
            public object GetService(Type serviceType)
            {
                return serviceType == typeof(ALVORIA.CrmDataProvider.ManagedConnection) ? AppContext.Instance.ManagedConnection : null;
            }
        }
    }
}
