/*
 * Signature system kinds; Topaz and Verifast are aliases sharing values 1 and 2.
 */
namespace selbeVio.SignatureAcquisition.Common
{
    public enum SystemType
    {
        None = 0,
        TopazSignatureSystem = 1,
        VerifastSignatureSystem = 2,
        Touch = 3,
        Remote = 4,
        TopazTablet = 5,
        Topaz = TopazSignatureSystem,
        Verifast = VerifastSignatureSystem
    }
}
