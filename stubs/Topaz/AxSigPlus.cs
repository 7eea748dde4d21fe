// Stand-in for the signature pad's ActiveX control (AxSIGPLUSLib.AxSigPlus): a plain Control (an AxHost
// cannot create its handle under Mono) that is the pad. While the tablet is on (TabletState 1), mouse
// strokes drawn on it are the pad's ink; its LCD is a bitmap the LCD calls draw into. The tablet answers
// on whatever type and port it is set to.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Topaz;

namespace AxSIGPLUSLib
{
    public class AxSigPlus : InkPadControl, ISupportInitialize
    {
        private readonly SigInk mInk = new SigInk();
        private Font mLcdFont = SystemFonts.DefaultFont;
        internal Bitmap Lcd = new Bitmap(240, 64);

        private protected override SigInk Ink => mInk;
        private protected override bool Capturing => TabletState == 1;
        private protected override int InkPenWidth => DisplayPenWidth;

        public AxSigPlus()
        {
            using (Graphics g = Graphics.FromImage(Lcd))
                g.Clear(Color.White);
        }

        public AxHost.State OcxState { get; set; }
        public void BeginInit() { }
        public void EndInit() { }

        public string SigString { get => mInk.SigString; set { mInk.SigString = value; Invalidate(); } }
        public short EncryptionMode { get => mInk.EncryptionMode; set => mInk.EncryptionMode = value; }
        public short TabletState { get; set; }
        public bool TabletComTest { get; set; }
        public short TabletType { get; set; }
        public short TabletComPort { get; set; }
        public bool TabletLCDMode { get; set; }
        public short TabletXStart { get; set; }
        public short TabletXStop { get; set; }
        public short TabletYStart { get; set; }
        public short TabletYStop { get; set; }
        public short TabletLogicalXSize { get; set; } = 2000;
        public short TabletLogicalYSize { get; set; } = 600;
        public short TabletFilterPoints { get; set; }
        public short TabletTimingAdvance { get; set; }
        public int TabletBaudRate { get; set; }
        public int TabletResolution { get; set; }
        public short LCDCaptureMode { get; set; }
        public short SigCompressionMode { get; set; }
        public short DisplayPenWidth { get; set; } = 1;
        public short JustifyMode { get; set; }
        public short DisplayMode { get; set; }

        public int NumberOfTabletPoints() => mInk.Points.Count;

        public void ClearTablet()
        {
            mInk.Clear();
            Invalidate();
        }

        public void DisableMessageBoxes(short disable) { }
        public void SetMultiUsbEnable(bool enable) { }
        public void SetEnableColor(short enable) { }
        public void SetImageScreenResolution(short resolution) { }
        public void SetAntiAliasEnable(short enable) { }
        public void SetLCDRetryCount(short count) { }
        public void SetDynamicPressure(short minimum, double factor, short maximum) { }
        public void LCDSetWindow(short xStart, short yStart, short xStop, short yStop) { }
        public void SetSigWindow(short coords, short xStart, short yStart, short xStop, short yStop) { }

        public void LCDSetTabletMap(short lcdType, short xSize, short ySize, short xStart, short yStart, short xStop, short yStop)
        {
            Lcd = new Bitmap(xSize, ySize);
            LCDRefresh(0, 0, 0, xSize, ySize);
        }

        /// <summary>Height in the high 16 bits, width in the low 16 bits.</summary>
        public int GetLCDSize() => (Lcd.Height << 16) | Lcd.Width;

        public void LCDSetFont(short height, short width, short escapement, short orientation, short weight, short italic, string faceName)
        {
            mLcdFont = new Font(faceName, height, GraphicsUnit.Pixel);
        }

        public int GetLCDStringSize(string text)
        {
            Size size = TextRenderer.MeasureText(text, mLcdFont);
            return (size.Height << 16) | size.Width;
        }

        /// <summary>Mode 0 clears the area; other modes leave it.</summary>
        public void LCDRefresh(short mode, short x, short y, short width, short height)
        {
            using (Graphics g = Graphics.FromImage(Lcd))
            {
                if (mode == 0)
                    g.FillRectangle(Brushes.White, x, y, width, height);
            }
        }

        public void LCDWriteString(short destination, short mode, short x, short y, short width, short height, int fontIndex, string text)
        {
            using (Graphics g = Graphics.FromImage(Lcd))
                TextRenderer.DrawText(g, text, mLcdFont, new Rectangle(x, y, width, height), Color.Black, Color.White);
        }

        /// <summary>
        /// The bitmap handle comes as an int, which cannot be read back under Mono (there it is a
        /// 64-bit GDI+ pointer cut short), so the area it covers is outlined on the LCD.
        /// </summary>
        public void LCDWriteBitmap(short destination, short mode, short x, short y, short width, short height, int hBitmap)
        {
            using (Graphics g = Graphics.FromImage(Lcd))
                g.DrawRectangle(Pens.Black, x, y, width - 1, height - 1);
        }
    }
}
