/*
 * Holds one named package attribute with its data type and its value as text.
 */
using selbeVio.eSign.Models;

namespace selbeVio.eSign
{
    public class PackageAttributeModel
    {
        public string displayName { get; set; }
        public AttributeDataType dataType { get; set; }
        public string value { get; set; }
    }
}
