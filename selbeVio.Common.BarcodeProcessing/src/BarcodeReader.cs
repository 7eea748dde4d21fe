using selbeVio.Common.BarcodeAnalysis;

using System;
using System.Collections.Generic;
using System.Drawing;

namespace selbeVio.Common.BarcodeProcessing
{


   /// <summary>
   /// Holds the search settings and creates a fresh engine reader for each call, so a change made
   /// between reads takes effect on the next read.
   /// </summary>
   public class BarcodeReader : IBarcodeReader
   {
      /// <summary>
      /// What directions to scan?  Top to bottom, bottom to top, left to right, right to left
      /// Scanning can be costly in both time and resource, so it is important to specify what directioins
      /// to scan, this defaults to Direction.All, which is expensive.
      /// </summary>
      public Direction ScanDirection { get; set; } = Direction.All;

      /// <summary>
      /// What encodings to scan for?  If Encoding.All, the engine has to check for all possible encodings this 
      /// costs resource & processing time.   If Encoding.None, it will not scan for barcodes at all.   The value
      /// defaults to Encoding.All.
      /// </summary>
      public Encoding BarcodeEncoding { get; set; } = Encoding.All;


      /// <summary>
      /// Read barcodes from an image
      /// </summary>
      /// <param name="image">The image to scan</param>
      /// <returns>The list of Barcodes read (may be empty)</returns>
      public List<ReadResultModel> Read(Bitmap image)
      {
         return new AtalasoftBarcodeReader { ScanDirection = ScanDirection, BarcodeEncoding = BarcodeEncoding}.Read(image);
      }

      /// <summary>
      /// Set the direction based on apriori knowledge of barcode location
      /// </summary>
      public void ConfigureReaderFromFormats(List<BarcodeFormatModel> barcodeFormats)
      {
         // An empty list leaves both settings unchanged, so the defaults (or earlier values) still
         // apply; a null list throws here.
         if (barcodeFormats.Count > 0)  // if there are formats... check them
         {
            // Both masks are cleared first so that only the formats listed are searched;
            // afterwards each value is the bitwise OR of every format's bits.
            this.ScanDirection = Direction.None;
            this.BarcodeEncoding = Encoding.None;
            foreach (var barcodeFormat in barcodeFormats)
            {
               // The bit test only skips formats whose bits are all in the mask already; OR-ing
               // them again would not change anything, so the test only saves work.
               if (Convert.ToBoolean(barcodeFormat.encoding & ~(int)this.BarcodeEncoding))
               {
                  this.BarcodeEncoding = this.BarcodeEncoding | (Encoding)barcodeFormat.encoding;
               }

               if (Convert.ToBoolean(barcodeFormat.scanDirection & ~(int)this.ScanDirection))
               {
                  this.ScanDirection = this.ScanDirection | (Direction)barcodeFormat.scanDirection;
               }

            }
         }
      }
   }
}
