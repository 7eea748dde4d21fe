// Stand-in for the Atalasoft DotImage TIFF codec: reads the frames of a TIFF and writes a chosen
// list of them back as one multipage TIFF.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Atalasoft.Imaging.Codec.Tiff
{
    /// <summary>One frame of a TIFF.</summary>
    public class TiffDirectory
    {
        internal TiffDirectory(Bitmap image)
        {
            Image = image;
        }

        internal Bitmap Image { get; }
    }

    public class TiffFile
    {
        public List<TiffDirectory> Images { get; } = new List<TiffDirectory>();

        public void Read(Stream stream)
        {
            using (var tiff = new Bitmap(stream))
            {
                int count = tiff.GetFrameCount(FrameDimension.Page);
                for (int frame = 0; frame < count; frame++)
                {
                    tiff.SelectActiveFrame(FrameDimension.Page, frame);
                    Images.Add(new TiffDirectory(AtalaImage.Copy(tiff)));
                }
            }
        }

        public void Save(string fileName)
        {
            using (var file = new FileStream(fileName, FileMode.Create))
            {
                StandIns.MultipageTiff.Write(file, Images.Select(i => i.Image));
            }
        }
    }
}
