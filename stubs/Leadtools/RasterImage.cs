// Stand-in for the LEADTOOLS imaging SDK: RasterImage keeps an image's grey levels, and
// CorrelationCommand finds a small image inside it by normalized cross-correlation.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Leadtools
{
    public enum RasterSupportType
    {
        Document = 0
    }

    public static class RasterSupport
    {
        /// <summary>Nothing here is locked: every feature works without a key.</summary>
        public static void Unlock(RasterSupportType type, string key)
        {
        }
    }

    /// <summary>An image held as its grey levels (0 to 255), row by row.</summary>
    public class RasterImage : IDisposable
    {
        internal readonly byte[] Grey;

        private RasterImage(byte[] grey, int width, int height)
        {
            Grey = grey;
            Width = width;
            Height = height;
        }

        public RasterImage(Image image)
        {
            Width = image.Width;
            Height = image.Height;
            Grey = new byte[Width * Height];
            using (var bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.DrawImage(image, 0, 0, Width, Height);
                }
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var row = new int[Width];
                for (int y = 0; y < Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, Width);
                    for (int x = 0; x < Width; x++)
                    {
                        Color c = Color.FromArgb(row[x]);
                        Grey[y * Width + x] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000);
                    }
                }
                bitmap.UnlockBits(data);
            }
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>A copy of the part of the image inside rectangle (cut to the image).</summary>
        public RasterImage Clone(Rectangle rectangle)
        {
            rectangle.Intersect(new Rectangle(0, 0, Width, Height));
            var grey = new byte[rectangle.Width * rectangle.Height];
            for (int y = 0; y < rectangle.Height; y++)
            {
                Array.Copy(Grey, (rectangle.Y + y) * Width + rectangle.X, grey, y * rectangle.Width, rectangle.Width);
            }
            return new RasterImage(grey, rectangle.Width, rectangle.Height);
        }

        public void Dispose()
        {
        }
    }
}

namespace Leadtools.ImageProcessing.Core
{
    /// <summary>
    /// Slides CorrelationImage over the image by XStep and YStep and writes the top left corner of
    /// each place where the normalized cross-correlation reaches Threshold (0 to 100) into Points,
    /// up to its length, skipping places that overlap one already found.
    /// </summary>
    public class CorrelationCommand
    {
        public int Threshold { get; set; }
        public int XStep { get; set; } = 1;
        public int YStep { get; set; } = 1;
        public Point[] Points { get; set; }
        public RasterImage CorrelationImage { get; set; }
        public int NumberOfPoints { get; private set; }

        public void Run(RasterImage image)
        {
            NumberOfPoints = 0;
            RasterImage mark = CorrelationImage;
            int count = mark.Width * mark.Height;
            double markMean = 0;
            foreach (byte g in mark.Grey)
            {
                markMean += g;
            }
            markMean /= count;
            double markVariance = 0;
            foreach (byte g in mark.Grey)
            {
                markVariance += (g - markMean) * (g - markMean);
            }
            for (int top = 0; top + mark.Height <= image.Height; top += Math.Max(1, YStep))
            {
                for (int left = 0; left + mark.Width <= image.Width; left += Math.Max(1, XStep))
                {
                    if (NumberOfPoints >= Points.Length)
                    {
                        return;
                    }
                    if (Overlaps(left, top, mark) || Correlation(image, mark, left, top, markMean, markVariance) * 100 < Threshold)
                    {
                        continue;
                    }
                    Points[NumberOfPoints++] = new Point(left, top);
                }
            }
        }

        private bool Overlaps(int left, int top, RasterImage mark)
        {
            for (int i = 0; i < NumberOfPoints; i++)
            {
                if (Math.Abs(Points[i].X - left) < mark.Width && Math.Abs(Points[i].Y - top) < mark.Height)
                {
                    return true;
                }
            }
            return false;
        }

        private static double Correlation(RasterImage image, RasterImage mark, int left, int top, double markMean, double markVariance)
        {
            double sum = 0, sumSquares = 0, sumProducts = 0;
            for (int y = 0; y < mark.Height; y++)
            {
                int row = (top + y) * image.Width + left;
                for (int x = 0; x < mark.Width; x++)
                {
                    double g = image.Grey[row + x];
                    sum += g;
                    sumSquares += g * g;
                    sumProducts += g * (mark.Grey[y * mark.Width + x] - markMean);
                }
            }
            double variance = sumSquares - sum * sum / mark.Grey.Length;
            // A flat window or a flat mark has no shape to compare.
            return variance <= 0 || markVariance <= 0 ? 0 : sumProducts / Math.Sqrt(variance * markVariance);
        }
    }
}
