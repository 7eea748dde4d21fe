namespace selbeVio.eSign.Launcher
{
    /// <summary>
    /// The levels the launcher writes at, as the int levels Log.WriteEntry takes: always
    /// written, method entry and exit, and details.
    /// </summary>
    public static class LogType
    {
        public const int LogAlways = 1;
        public const int LogDebug = 2;
        public const int LogInfo = 3;
    }
}
