using System;
using System.Runtime.Serialization;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Resolves the type names saved in JSON ("$type") against the running assembly, whatever assembly name was saved with them.
    /// </summary>
    public class UseCurrentAssemblyDeserialisationBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves saved JSON type names.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The running assembly is tried first, whatever assembly name was saved. The saved
            // assembly-qualified name is used only if that fails, and yields null when neither
            // resolves.
            return typeof(UseCurrentAssemblyDeserialisationBinder).Assembly.GetType(typeName) ?? Type.GetType(typeName + ", " + assemblyName);
        }
    }
}
