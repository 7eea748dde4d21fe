/*
 * String constants that name an event wait handle and a memory-mapped file.
 */
namespace ESSClientApi.Utils
{
    public class Constants
    {
        public const string eSignESSMessageEventWaitHandleName = @"eSignESSMessageEventWaitHandle";
        public const string eSignESSMemoryMappedFileName = "eSignESSMemoryMappedFile";
    }
}
