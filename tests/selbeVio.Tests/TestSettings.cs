using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The tests share process-wide state (environment variables, the WinForms message loop, the
// client's static environment), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace selbeVio.Tests
{
    internal static class MonoWinForms
    {
        private static readonly FieldInfo InvokeControl = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// Mono posts the work of every WinForms synchronization context through one control, made on
        /// the first UI thread of the process: a test's UI thread takes it over for its own messages.
        /// </summary>
        internal static void ClaimSynchronizationContext()
        {
            var invokeControl = new Control();
            invokeControl.CreateControl();
            InvokeControl.SetValue(null, invokeControl);
        }
    }
}
