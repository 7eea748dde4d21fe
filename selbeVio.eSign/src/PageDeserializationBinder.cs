using System;
using System.Text.RegularExpressions;

namespace selbeVio.eSign
{
    /// <summary>
    /// A special <see cref="System.Runtime.Serialization.SerializationBinder">SerializationBinder</see> that
    /// allows us to deserialize document from previous versions (i.e. when the version numbers are different)
    /// </summary>
    public class PageDeserializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Stands for the regex group that holds the bare assembly name.
        /// </summary>
        private const string mReplacementName = "${asmFileNameName}";

        /// <summary>
        /// Matches a full selbeVio assembly name and captures only the part before the first comma,
        /// so version, culture and key are dropped.
        /// </summary>
        private Regex mAssemblyRegex = new Regex(@"(?<asmFileNameName>selbeVio[.]{1}[^,]+), Version=[^,]+, Culture=[^,]+, PublicKeyToken=(?:null|[a-fA-F0-9]{16})", RegexOptions.Singleline | RegexOptions.CultureInvariant);

        /// <summary>
        /// Binds the type from the assembly name and the type name.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <returns>The bound type</returns>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // -- Modify the assemblyName and/or typeName so that TypeGetType function is able to find these type (otherwise, exception may be thrown)
            if (assemblyName.Contains("selbeVio.Common.FormLibrary") || typeName.Contains("selbeVio.Common.FormLibrary"))
            {
                assemblyName = mAssemblyRegex.Replace(assemblyName, mReplacementName);
                typeName = mAssemblyRegex.Replace(typeName, mReplacementName);
            }

            // Returns null when the type cannot be resolved, because Type.GetType is called
            // without throwOnError.
            return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
        }
    }
}
