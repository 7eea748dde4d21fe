// Stand-in for the Atalasoft barcode reading SDK: BarCodeReader.ReadBars hands the reading on to
// ZXing.Net, one ZXing reader per call, and gives the symbologies back as the SDK's flag values.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Atalasoft.Imaging;
using ZXing;

namespace Atalasoft.Barcoding.Reading
{
    [Flags]
    public enum Symbologies
    {
        Code128 = 1 << 3,
        Code39 = 1 << 5,
        DataMatrix = 1 << 7,
        PDF417 = 1 << 15,
        QRCode = 1 << 20
    }

    [Flags]
    public enum Directions
    {
        LeftToRight = 1,
        TopToBottom = 2,
        RightToLeft = 4,
        BottomToTop = 8
    }

    public enum Code39Options
    {
        None = 0,
        ExtendedAscii = 1
    }

    public class ReadOpts
    {
        public Symbologies Symbology { get; set; }
        public Directions Direction { get; set; }
        /// <summary>Empty reads the whole image.</summary>
        public Rectangle RectOfInterest { get; set; }
        /// <summary>Scan lines that must agree on a bar (ZXing decides this itself).</summary>
        public int ScanBarsToRead { get; set; }
        /// <summary>Pixels between scan lines (ZXing decides this itself).</summary>
        public int ScanInterval { get; set; }
        public Code39Options Code39Options { get; set; }
    }

    public class BarCode
    {
        public Rectangle BoundingRect { get; internal set; }
        public string DataString { get; internal set; }
        public Symbologies Symbology { get; internal set; }
        public Directions ReadDirection { get; internal set; }
    }

    public class BarCodeReader : IDisposable
    {
        private static readonly Dictionary<Symbologies, BarcodeFormat> Formats = new Dictionary<Symbologies, BarcodeFormat>
        {
            { Symbologies.Code128, BarcodeFormat.CODE_128 },
            { Symbologies.Code39, BarcodeFormat.CODE_39 },
            { Symbologies.DataMatrix, BarcodeFormat.DATA_MATRIX },
            { Symbologies.PDF417, BarcodeFormat.PDF_417 },
            { Symbologies.QRCode, BarcodeFormat.QR_CODE },
        };

        private readonly AtalaImage image;

        public BarCodeReader(AtalaImage image)
        {
            this.image = image;
        }

        /// <summary>Every bar of the chosen symbologies read in the chosen directions; empty when none.</summary>
        public BarCode[] ReadBars(ReadOpts options)
        {
            var formats = Formats.Where(f => options.Symbology.HasFlag(f.Key)).Select(f => f.Value).ToList();
            var found = new List<BarCode>();
            if (formats.Count == 0)
            {
                return found.ToArray();
            }
            Rectangle area = options.RectOfInterest.IsEmpty ? new Rectangle(0, 0, image.Width, image.Height) : options.RectOfInterest;
            using (Bitmap part = image.Bitmap.Clone(area, image.Bitmap.PixelFormat))
            {
                Read(part, formats, options, area, found);
            }
            return found.ToArray();
        }

        private static void Read(Bitmap bitmap, List<BarcodeFormat> formats, ReadOpts options, Rectangle area, List<BarCode> found)
        {
            var reader = new BarcodeReader { AutoRotate = false };
            reader.Options.PossibleFormats = formats;
            reader.Options.TryHarder = true;
            reader.Options.UseCode39ExtendedMode = options.Code39Options == Code39Options.ExtendedAscii;
            foreach (Result result in reader.DecodeMultiple(bitmap) ?? new Result[0])
            {
                // ZXing also tries a 1D bar turned a quarter to the left (270) and reversed (+180).
                int degrees = result.ResultMetadata != null && result.ResultMetadata.TryGetValue(ResultMetadataType.ORIENTATION, out object orientation) ? (int)orientation : 0;
                Directions direction = degrees == 270 ? Directions.TopToBottom : degrees == 90 ? Directions.BottomToTop : degrees == 180 ? Directions.RightToLeft : Directions.LeftToRight;
                Symbologies symbology = Formats.First(f => f.Value == result.BarcodeFormat).Key;
                if (!options.Direction.HasFlag(direction))
                {
                    continue;
                }
                var points = result.ResultPoints.Where(p => p != null).Select(p => new PointF(p.X, p.Y)).ToList();
                int left = (int)points.Min(p => p.X), top = (int)points.Min(p => p.Y);
                found.Add(new BarCode
                {
                    BoundingRect = new Rectangle(area.X + left, area.Y + top, (int)points.Max(p => p.X) - left + 1, (int)points.Max(p => p.Y) - top + 1),
                    DataString = result.Text,
                    Symbology = symbology,
                    ReadDirection = direction
                });
            }
        }

        public void Dispose()
        {
        }
    }
}
