namespace selbeVio.SignatureAcquisition
{
    /// <summary>
    /// Log levels as the Topaz system writes them: 1 for errors, 2 for entering and leaving
    /// methods, 3 for the details.
    /// </summary>
    internal enum LogLevel
    {
        Error = 1,
        FullDebug = 2,
        Diagnostic = 3
    }
}
