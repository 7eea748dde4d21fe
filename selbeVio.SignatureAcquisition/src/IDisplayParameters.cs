/*
 * Declares a settable text string and bitmap image pair for display.
 */
using System.Drawing;

namespace selbeVio.SignatureAcquisition
{
    public interface IDisplayParameters
    {
        string Text { get; set; }
        Bitmap Image { get; set; }
    }
}
