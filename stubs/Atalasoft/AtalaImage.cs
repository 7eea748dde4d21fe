// Stand-in for the Atalasoft DotImage imaging SDK: AtalaImage, its resolution and the image
// commands the suite calls, done with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Atalasoft.Imaging
{
    public enum ResolutionUnit
    {
        PixelsPerInch = 1
    }

    public class Dpi
    {
        public Dpi(double x, double y, ResolutionUnit units)
        {
            X = x;
            Y = y;
            Units = units;
        }

        public double X { get; }
        public double Y { get; }
        public ResolutionUnit Units { get; }
    }

    /// <summary>An image held as a 32 bpp Bitmap of its own.</summary>
    public class AtalaImage : IDisposable
    {
        /// <summary>
        /// Every AtalaImage here holds a 32 bpp ARGB Bitmap, whatever the pixel format of the file
        /// or Bitmap it came from, whereas DotImage keeps an image in its own pixel format, such as
        /// 1 bpp or 8 bpp grayscale.
        /// </summary>
        internal Bitmap Bitmap { get; private set; }

        internal AtalaImage(Bitmap ownBitmap)
        {
            Bitmap = ownBitmap;
        }

        public AtalaImage(string fileName)
        {
            using (var source = new Bitmap(fileName))
            {
                Bitmap = Copy(source);
            }
        }

        /// <summary>Copies the Bitmap: the caller keeps its own.</summary>
        public static AtalaImage FromBitmap(Bitmap bitmap)
        {
            return new AtalaImage(Copy(bitmap));
        }

        public int Width => Bitmap.Width;
        public int Height => Bitmap.Height;

        public Dpi Resolution
        {
            // A new Mono Bitmap may tell 0 DPI: that reads as 96.
            get { return new Dpi(Bitmap.HorizontalResolution > 0 ? Bitmap.HorizontalResolution : 96, Bitmap.VerticalResolution > 0 ? Bitmap.VerticalResolution : 96, ResolutionUnit.PixelsPerInch); }
            set { Bitmap.SetResolution((float)value.X, (float)value.Y); }
        }

        public Bitmap ToBitmap()
        {
            return Copy(Bitmap);
        }

        public void Dispose()
        {
            Bitmap?.Dispose();
            Bitmap = null;
        }

        internal static Bitmap Copy(Image source)
        {
            var copy = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            if (source.HorizontalResolution > 0 && source.VerticalResolution > 0)
            {
                copy.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            }
            using (Graphics g = Graphics.FromImage(copy))
            {
                g.DrawImage(source, 0, 0, source.Width, source.Height);
            }
            return copy;
        }

        /// <summary>The pixels as 0xAARRGGBB values, row by row.</summary>
        internal int[] GetPixels()
        {
            var data = Bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var pixels = new int[Width * Height];
            for (int y = 0; y < Height; y++)
            {
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * Width, Width);
            }
            Bitmap.UnlockBits(data);
            return pixels;
        }

        internal static AtalaImage FromPixels(int[] pixels, int width, int height, Dpi resolution)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            bitmap.SetResolution((float)resolution.X, (float)resolution.Y);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);
            }
            bitmap.UnlockBits(data);
            return new AtalaImage(bitmap);
        }
    }
}

namespace Atalasoft.Imaging.ImageProcessing
{
    public class ImageResults
    {
        internal ImageResults(AtalaImage image)
        {
            Image = image;
        }

        public AtalaImage Image { get; }
    }

    /// <summary>A command leaves its source image alone and gives back a new one.</summary>
    public abstract class ImageCommand
    {
        public ImageResults Apply(AtalaImage image)
        {
            return new ImageResults(Run(image));
        }

        protected abstract AtalaImage Run(AtalaImage image);

        internal static int Luminance(int argb)
        {
            Color c = Color.FromArgb(argb);
            return (c.R * 299 + c.G * 587 + c.B * 114) / 1000;
        }

        internal static AtalaImage Resample(AtalaImage image, Rectangle source, Size size, System.Drawing.Drawing2D.InterpolationMode mode)
        {
            var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            bitmap.SetResolution((float)image.Resolution.X, (float)image.Resolution.Y);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Mono blends the edge pixels with the bitmap's transparent black: a white ground
                // keeps a white image's edges white.
                g.Clear(Color.White);
                g.InterpolationMode = mode;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                using (var attributes = new ImageAttributes())
                {
                    attributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    g.DrawImage(image.Bitmap, new Rectangle(Point.Empty, size), source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                }
            }
            return new AtalaImage(bitmap);
        }
    }

    /// <summary>Resamples the whole image to a new pixel size.</summary>
    public class ResampleCommand : ImageCommand
    {
        public ResampleCommand(Size size)
        {
            Size = size;
        }

        public Size Size { get; set; }

        protected override AtalaImage Run(AtalaImage image)
        {
            return Resample(image, new Rectangle(0, 0, image.Width, image.Height), Size, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic);
        }
    }

    /// <summary>Trims the border rows and columns whose pixels all lie within MaxNorm of BorderColor.</summary>
    public class AutoCropCommand : ImageCommand
    {
        public bool DelayedEval { get; set; }
        public Color BorderColor { get; set; } = Color.White;
        public double MaxNorm { get; set; }

        protected override AtalaImage Run(AtalaImage image)
        {
            int width = image.Width, height = image.Height;
            int[] pixels = image.GetPixels();
            int left = width, right = -1, top = height, bottom = -1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = Color.FromArgb(pixels[y * width + x]);
                    double norm = Math.Sqrt(Math.Pow(c.R - BorderColor.R, 2) + Math.Pow(c.G - BorderColor.G, 2) + Math.Pow(c.B - BorderColor.B, 2));
                    if (norm > MaxNorm)
                    {
                        left = Math.Min(left, x);
                        right = Math.Max(right, x);
                        top = Math.Min(top, y);
                        bottom = Math.Max(bottom, y);
                    }
                }
            }
            if (right < 0)
            {
                // Nothing but border: the image stays as it is.
                return new AtalaImage(AtalaImage.Copy(image.Bitmap));
            }
            var bounds = Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
            var cropped = image.Bitmap.Clone(bounds, PixelFormat.Format32bppArgb);
            cropped.SetResolution((float)image.Resolution.X, (float)image.Resolution.Y);
            return new AtalaImage(cropped);
        }
    }
}

namespace Atalasoft.Imaging.ImageProcessing.Document
{
    public enum ResampleDocumentMethod
    {
        Default = 0,
        HighQuality = 1
    }

    /// <summary>Makes a two-level image: pixels brighter than InputThreshold become white, the others black.</summary>
    public class SimpleThresholdCommand : ImageCommand
    {
        public int InputThreshold { get; set; } = 127;

        /// <summary>
        /// The result is a 32 bpp image holding only black and white pixels, whereas DotImage's
        /// SimpleThresholdCommand gives a 1 bpp image.
        /// </summary>
        protected override AtalaImage Run(AtalaImage image)
        {
            int[] pixels = image.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Luminance(pixels[i]) > InputThreshold ? Color.White.ToArgb() : Color.Black.ToArgb();
            }
            return AtalaImage.FromPixels(pixels, image.Width, image.Height, image.Resolution);
        }
    }

    /// <summary>
    /// Resamples SourceRect of a document image to DestSize and keeps it two-level: a pixel turns
    /// black when its resampled darkness is above CutOff (0 to 255), so thin strokes survive.
    /// </summary>
    public class ResampleDocumentCommand : ImageCommand
    {
        public Rectangle SourceRect { get; set; }
        public Size DestSize { get; set; }
        public int CutOff { get; set; }
        public ResampleDocumentMethod DocumentMethod { get; set; }

        protected override AtalaImage Run(AtalaImage image)
        {
            Rectangle source = SourceRect.IsEmpty ? new Rectangle(0, 0, image.Width, image.Height) : SourceRect;
            var mode = DocumentMethod == ResampleDocumentMethod.HighQuality
                ? System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic
                : System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            using (AtalaImage resampled = Resample(image, source, DestSize, mode))
            {
                int[] pixels = resampled.GetPixels();
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = 255 - Luminance(pixels[i]) > CutOff ? Color.Black.ToArgb() : Color.White.ToArgb();
                }
                return AtalaImage.FromPixels(pixels, DestSize.Width, DestSize.Height, image.Resolution);
            }
        }
    }
}
