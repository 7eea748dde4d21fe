using System;
using System.Reflection;
using System.Text;

namespace selbeVio.eSign
{
    public class ExceptionManager
    {
        /// <summary>
        /// The text shown under More in ExceptionForm: when and where the error happened, then the
        /// exception with its inner exceptions and stack traces.
        /// </summary>
        public static string ExceptionToString(Exception ex)
        {
            var text = new StringBuilder();
            text.AppendLine("Date and time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            text.AppendLine("Application: selbeVio.eSign " + Assembly.GetExecutingAssembly().GetName().Version);
            text.AppendLine("Operating system: " + Environment.OSVersion);
            text.AppendLine();
            text.Append(ex);
            return text.ToString();
        }
    }
}
