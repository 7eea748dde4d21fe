// Stand-in for the signature pad's COM library (SIGPLUSLib): a SigPlus object without a pad that loads
// a SigString and writes its ink into a BMP buffer.
using Topaz;

namespace SIGPLUSLib
{
    public interface SigPlus
    {
        string SigString { get; set; }
        short EncryptionMode { get; set; }
        short JustifyMode { get; set; }
        short JustifyX { get; set; }
        short JustifyY { get; set; }
        short ImageXSize { get; set; }
        short ImageYSize { get; set; }
        short ImagePenWidth { get; set; }
        short ImageFileFormat { get; set; }
        void InitSigPlus();
        void ClearTablet();
        int NumberOfTabletPoints();
        void BitMapBufferWrite();
        byte[] GetBitmapBufferBytes();
        void BitMapBufferClose();
    }

    public class SigPlusClass : SigPlus
    {
        internal readonly SigInk Ink = new SigInk();
        private byte[] mBuffer;

        public string SigString { get => Ink.SigString; set => Ink.SigString = value; }
        public short EncryptionMode { get => Ink.EncryptionMode; set => Ink.EncryptionMode = value; }
        public short JustifyMode { get; set; }
        public short JustifyX { get; set; }
        public short JustifyY { get; set; }
        public short ImageXSize { get; set; }
        public short ImageYSize { get; set; }
        public short ImagePenWidth { get; set; } = 1;
        /// <summary>Only 0 (BMP) is written.</summary>
        public short ImageFileFormat { get; set; }

        public void InitSigPlus() => Ink.Clear();
        public void ClearTablet() => Ink.Clear();
        public int NumberOfTabletPoints() => Ink.Points.Count;

        /// <summary>Justify mode 0 draws the ink where it lies; any other mode fits it to the image less JustifyX/JustifyY.</summary>
        public void BitMapBufferWrite() => mBuffer = Ink.RenderBmp(ImageXSize, ImageYSize, ImagePenWidth, JustifyMode != 0, JustifyX, JustifyY);
        public byte[] GetBitmapBufferBytes() => mBuffer;
        public void BitMapBufferClose() => mBuffer = null;
    }
}
