using System;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// A session on the CRM services of a program: where it keeps files (no directory) and the
    /// services it is given, and whether it only reflects the settings it is handed.
    /// </summary>
    public class CrmServiceSession
    {
        public enum DirectoryType
        {
            None
        }

        public CrmServiceSession(DirectoryType inDirectoryType, IServiceProvider inServices)
        {
            Directory = inDirectoryType;
            Services = inServices;
        }

        public DirectoryType Directory { get; private set; }

        public IServiceProvider Services { get; private set; }

        public bool OnlyReflection { get; private set; }

        public void SetOnlyReflection(bool inOnlyReflection)
        {
            OnlyReflection = inOnlyReflection;
        }
    }
}
