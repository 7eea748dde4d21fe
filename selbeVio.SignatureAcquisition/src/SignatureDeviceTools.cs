using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using selbeVio.SignatureAcquisition.Common;

namespace selbeVio.SignatureAcquisition
{
    /// <summary>
    /// The device settings file: SystemSettings holds the DeviceID of the chosen tablet and a
    /// Tablet element with one child per entry of the tablet's SigPlus.ini (TabletType,
    /// TabletComPort, TabletModel, HostName, Port...). Its SystemType entry, a SystemType name or
    /// number, picks the signature system; without one it is Topaz.
    /// </summary>
    public static class SignatureDeviceTools
    {
        public static SystemType GetSignatureSystemType(string deviceSettingsPath)
        {
            using (DataSet deviceSettings = new DataSet())
            {
                deviceSettings.ReadXml(deviceSettingsPath);
                return GetSignatureSystemType(deviceSettings);
            }
        }

        public static SystemType GetSignatureSystemType(DataSet deviceSettings)
        {
            DataTable tablet = deviceSettings.Tables["Tablet"];
            if (tablet != null && tablet.Columns.Contains("SystemType") && tablet.Rows.Count > 0 && tablet.Rows[0]["SystemType"] != DBNull.Value)
            {
                return (SystemType)Enum.Parse(typeof(SystemType), tablet.Rows[0]["SystemType"].ToString(), true);
            }
            return SystemType.Topaz;
        }

        /// <summary>
        /// Writes the settings file for the tablet from its SigPlus.ini text; [sections], comments
        /// and lines without '=' are left out. False when the file cannot be written.
        /// </summary>
        public static bool CopyConfigFile(int deviceID, string sigPlusIni, string deviceSettingsPath)
        {
            XElement tablet = new XElement("Tablet");
            foreach (string line in (sigPlusIni ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = line.IndexOf('=');
                if (equals > 0 && !line.TrimStart().StartsWith(";") && !line.TrimStart().StartsWith("["))
                {
                    tablet.Add(new XElement(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
                }
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(deviceSettingsPath));
                new XDocument(new XElement("SystemSettings", new XElement("DeviceID", deviceID), tablet)).Save(deviceSettingsPath);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the settings file of the tablet marked isDefault and returns it; null, and no
        /// file, when none is marked.
        /// </summary>
        public static TabletModel GetDefaultTablet(List<TabletModel> tablets, string deviceSettingsPath)
        {
            TabletModel tablet = tablets?.FirstOrDefault(t => t.isDefault);
            if (tablet != null)
            {
                CopyConfigFile(tablet.id, tablet.sigPlusIni, deviceSettingsPath);
            }
            return tablet;
        }
    }
}
