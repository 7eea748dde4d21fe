// Shared by the Atalasoft and O2S stand-ins: writes Bitmaps as the pages of one TIFF (Mono's
// System.Drawing cannot add frames to a TIFF), handing the encoding on to LibTiff.NET.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.LibTiff.Classic;

namespace StandIns
{
    /// <summary>
    /// Each Bitmap becomes one LZW-compressed 8-bit RGB page, with alpha dropped. The pages are
    /// built in a memory buffer that outlives the Tiff through the kept-open client stream, and the
    /// buffer is copied to the output only once every page is written.
    /// </summary>
    internal static class MultipageTiff
    {
        internal static void Write(Stream output, IEnumerable<Bitmap> pages)
        {
            using (var buffer = new MemoryStream())
            {
                using (Tiff tiff = Tiff.ClientOpen("pages", "w", buffer, new KeepOpenTiffStream()))
                {
                    foreach (Bitmap page in pages)
                    {
                        tiff.SetField(TiffTag.IMAGEWIDTH, page.Width);
                        tiff.SetField(TiffTag.IMAGELENGTH, page.Height);
                        tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                        tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                        tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                        tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                        tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                        tiff.SetField(TiffTag.ROWSPERSTRIP, 16);
                        tiff.SetField(TiffTag.XRESOLUTION, page.HorizontalResolution);
                        tiff.SetField(TiffTag.YRESOLUTION, page.VerticalResolution);
                        tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                        tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                        BitmapData data = page.LockBits(new Rectangle(0, 0, page.Width, page.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                        try
                        {
                            byte[] row = new byte[page.Width * 3];
                            for (int y = 0; y < page.Height; y++)
                            {
                                System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                                // GDI+ keeps BGR; TIFF wants RGB.
                                for (int x = 0; x < row.Length; x += 3)
                                {
                                    byte b = row[x];
                                    row[x] = row[x + 2];
                                    row[x + 2] = b;
                                }
                                tiff.WriteScanline(row, y);
                            }
                        }
                        finally
                        {
                            page.UnlockBits(data);
                        }
                        tiff.WriteDirectory();
                    }
                }
                buffer.WriteTo(output);
            }
        }

        private class KeepOpenTiffStream : TiffStream
        {
            public override void Close(object clientData)
            {
            }
        }
    }
}
