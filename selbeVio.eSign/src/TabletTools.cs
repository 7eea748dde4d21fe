using System;
using System.IO;
using System.Xml.Linq;

namespace selbeVio.eSign
{
    public static class TabletTools
    {
        /// <summary>
        /// The device settings file of the tablet in use, as SignatureDeviceTools writes it.
        /// </summary>
        public static string TabletSettingsPath => Path.Combine(EsignEnvironment.LocalAppDataPath, "TabletSettings.xml");

        /// <summary>
        /// A settings file of an older spec, without the DeviceID of its tablet, is removed, so that
        /// the default tablet's settings are written in its place.
        /// </summary>
        public static void UpdateTabletSettingsFile()
        {
            try
            {
                if (File.Exists(TabletSettingsPath) && XDocument.Load(TabletSettingsPath).Root?.Element("DeviceID") == null)
                {
                    Log.WriteEntry(3, "Removing the tablet settings of an older format");
                    File.Delete(TabletSettingsPath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Exception updating the tablet settings file");
            }
        }
    }
}
