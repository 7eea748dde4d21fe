namespace selbeVio.Common.Models.Constants
{
    /// <summary>
    /// The application id the client licence check sends: eSign's own, or the test level that
    /// sends no MAC address.
    /// </summary>
    public static class anCheckLevel
    {
        public const int clNone = 22;
        public const int clTest = -99;
    }
}
