using System.Resources;

namespace DocumentsCorePackServerConfig.Properties
{
    /// <summary>
    /// The web addresses the tool links to, kept in UrlResources.resx by name.
    /// </summary>
    internal static class UrlResources
    {
        private static readonly ResourceManager resources = new ResourceManager("DocumentsCorePackServerConfig.Properties.UrlResources", typeof(UrlResources).Assembly);

        public static string GetUrl(string name)
        {
            return resources.GetString(name);
        }
    }
}
