using System;

namespace ALVORIA.LicenseManager
{
    /// <summary>
    /// The installation folder of the products, whose files the licence checks inspect: the licence
    /// manager is installed with them, so it is the licence manager's own folder.
    /// </summary>
    public static class InstallPaths
    {
        public static string GetInformationPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        public static string GetTitanInstallationPath()
        {
            return GetInformationPath();
        }
    }
}
