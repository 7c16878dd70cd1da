/*
 * Defines an attribute that carries an explicit method name given as a string, returned by both
 * Name and ToString.
 */
namespace ALVORIA.CrmDataProvider.BrimeZa
{
    using System;

    /// <summary>
    /// Overrides the reflectiopn MethodName routine, example try.. catch blocks may add name parts to your method header
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
    public class MethodName : System.Attribute
    { 
        private string name; 
        /// <summary>
        /// The name is fixed at construction because the class gives no way to change it later.
        /// </summary>
        public MethodName(string name) 
        { 
            this.name = name; 
        } 
        public string Name 
        { 
            get { return name; } 
        } 
        public override string ToString() 
        { 
            return Name; 
        } 
    } 
}    
