using System;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// Attribute for a logging event. If set is used for debug output.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
    public class MethodName: Attribute
    {
        private string name;

        /// <summary>
        /// name may be null; the logger then ignores the attribute and uses the method's own name.
        /// </summary>
        public MethodName(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Name of attribute. This name is used for the debug output instead of the method name (if debug is enabled)
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Convert to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
