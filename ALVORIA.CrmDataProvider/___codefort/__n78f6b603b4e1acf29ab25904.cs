using ALVORIA.CrmDataProvider.BrimeZa;

namespace ___codefort {
    /// <summary>
    /// Log scope type of the hashed logging names: a scope of the BrimeZa logging
    /// (TaggedDebugger implements it).
    /// </summary>
    public interface __n534fb88963f832f3282eb4c5 : IStaticDebugger {
    }

    /// <summary>
    /// Hashed logging names used by the web app, the template import manager and the launcher, forwarding to the BrimeZa Debugger.
    /// </summary>
    public static class __n78f6b603b4e1acf29ab25904 {
        /// <summary>Is debugging active.</summary>
        public static bool __n18dd7926f4ec98933fb7efb0() {
            return Debugger.DebuggingIsActive;
        }

        /// <summary>Turns debugging on or off.</summary>
        public static void __n58c5f4c235f2f5d253988a55(bool active) {
            Debugger.DebuggingIsActive = active;
        }

        /// <summary>File name of the static log.</summary>
        public static void __ne8fed1c141fa32dba514d01d(string fileName) {
            Debugger.StaticDebugFileName = fileName;
        }

        /// <summary>The static log scope.</summary>
        public static IStaticDebugger __n9755a156dca3921761ab4b8d() {
            return Debugger.StaticDebugger;
        }

        /// <summary>The debug context of the current user.</summary>
        public static UserDebug __ncca449496087084f8b87bc16() {
            return Debugger.UserDebugger;
        }

        /// <summary>Are exceptions rethrown after they are logged.</summary>
        public static bool __n7cfb134ca6b95344282fea8e() {
            return Debugger.ThrowOnException;
        }
    }
}
