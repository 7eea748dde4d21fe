using System;
using System.IO;

namespace selbeVio.eSign
{
    /// <summary>
    /// A file stream over a package file that may be closed more than once (by Close and by the
    /// using block around it).
    /// </summary>
    public class SafeFileStream : IDisposable
    {
        public SafeFileStream(string path, FileMode mode, FileAccess access, FileShare share)
        {
            UnderlyingStream = new FileStream(path, mode, access, share);
        }

        public Stream UnderlyingStream { get; private set; }

        public void Close()
        {
            UnderlyingStream?.Dispose();
            UnderlyingStream = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
