/*
 * Byte-backed dictionary modes, with None as zero.
 */
namespace selbeVio.eSign
{
    public enum TypeOfDictionary : byte
    {
        None = 0,
        Automatic = 1,
        Manual = 2
    }
}
