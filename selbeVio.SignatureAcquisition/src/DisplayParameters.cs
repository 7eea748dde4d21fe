using System.Drawing;

namespace selbeVio.SignatureAcquisition
{
    /// <summary>
    /// What to show on the pad's display, and where. The enum values are handed to the pad as
    /// they are; mode 0 clears the area before writing.
    /// </summary>
    public class DisplayParameters : IDisplayParameters
    {
        public enum DisplayDestination
        {
            LCD = 0,
            Both = 1,
            InkPadLcd = 2
        }

        public enum DisplayMode
        {
            Clear = 0,
            WriteOnto = 1
        }

        public DisplayDestination Destination { get; set; }
        public DisplayMode Mode { get; set; }
        public short XPos { get; set; }
        public short YPos { get; set; }
        public string Text { get; set; }
        public Bitmap Image { get; set; }

        public DisplayParameters(DisplayDestination destination, DisplayMode mode, short xPos, short yPos, string text)
        {
            Destination = destination;
            Mode = mode;
            XPos = xPos;
            YPos = yPos;
            Text = text;
        }

        public DisplayParameters(DisplayDestination destination, DisplayMode mode, short xPos, short yPos, Bitmap image)
            : this(destination, mode, xPos, yPos, (string)null)
        {
            Image = image;
        }
    }
}
