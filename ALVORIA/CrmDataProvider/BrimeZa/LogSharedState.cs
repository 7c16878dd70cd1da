/*
 * Declares a class holding two private static fields: a lock object and an assembly reference that
 * starts null.
 */
using System.Reflection;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    public class LogSharedState
    {
        private static object threadLock = new object();
        private static System.Reflection.Assembly loadedAssembly = null;
    }
}
