/*
 * Declares the contract for a signature capture device: it is set up from a device-settings
 * DataSet, runs acquisitions that are bracketed by the StartAcquiring and DoneAcquiring events,
 * and then exposes the captured signature as data, a validity flag and a bitmap.
 */
using System.Drawing;
using System.Data;

using selbeVio.Common.ClientTools;
using selbeVio.SignatureAcquisition.Common;

namespace selbeVio.SignatureAcquisition
{
    public interface ISignatureSystem
    {
        event StartAcquiringEventHandler StartAcquiring;

        event DoneAcquiringEventHandler DoneAcquiring;

        bool DisplaySupport { get; }

        bool IsTabletPC { get; }

        LogFile Log { get; set; }

        AcquisitionControl Parent { get; }

        bool SignatureSystemInitialized { get; }

        bool ShowLogo { get; set; }

        bool ShowSignatureArea { get; set; }

        string SignatureData { get; set; }

        SystemType SignatureSystemType { get; }

        /// <summary>
        /// simulateTablet defaults to false, so callers may pass only the settings.
        /// </summary>
        void InitializeSignatureSystem(DataSet deviceSettings, bool simulateTablet = false);

        void ShutDownSignatureSystem();

        void StartAcquisition();

        void StartAcquisition(string[] displayText);

        void CancelAcquisition();

        void ShowText(DisplayParameters @params);

        void ShowImage(DisplayParameters @params);

        Bitmap GetSignatureImage(Rectangle area, int pagePixelWidth);

        bool IsSignatureValid();

        string GetDescription(string deviceSettingsPath);

        bool ConfigureSignatureSystem(string deviceSettingsPath);
    }
}
