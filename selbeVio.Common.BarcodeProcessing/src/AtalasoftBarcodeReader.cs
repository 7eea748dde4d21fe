using Atalasoft.Barcoding.Reading;
using Atalasoft.Imaging;

using System.Collections.Generic;
using System.Drawing;

namespace selbeVio.Common.BarcodeProcessing
{

   internal class AtalasoftBarcodeReader : IBarcodeReader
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
      /// Scan an image for barcodes
      /// </summary>
      /// <param name="image">The bitmap to scan</param>
      /// <returns>A list of barcodes read (maybe empty)</returns>
      public List<ReadResultModel> Read(Bitmap image)
      {
         List<ReadResultModel> readResults = new List<ReadResultModel>();
         // The converted image and the reader are disposed when the scan ends, but the caller's
         // Bitmap is left open and still belongs to the caller.
         using (AtalaImage atalaImage = AtalaImage.FromBitmap(image))
         {
            using (var barcodeReader = new BarCodeReader(atalaImage))
            {
               // The enum values are cast straight to the engine's Symbologies and Directions, so
               // Encoding and Direction bits must keep matching the engine's flag values.
               ReadOpts readOptions = new ReadOpts
               {
                  Symbology = (Symbologies)this.BarcodeEncoding,
                  Direction = (Directions)this.ScanDirection,
                  RectOfInterest = Rectangle.Empty,
                  ScanBarsToRead = 1,
                  ScanInterval = 5,
               };
               // This is an exact match, so it applies only when Code39 is the sole symbology; in
               // a combined mask it is not set.
               if (readOptions.Symbology == Symbologies.Code39)
               {
                  // No way to tell Atalasoft that Code39 is full ASCII
                  // we could do 32 codes (Code39 Extended ASCII), (Code39FullAscii or code39FullAsciiStandard)
                  // but not full ASCII
                  readOptions.Code39Options = Code39Options.ExtendedAscii; 
               }
               // Each bar found becomes one result; an image with no barcodes gives an empty list,
               // not null.
               var atalaBarcodes = barcodeReader.ReadBars(readOptions);
               foreach (var atalaBarcode in atalaBarcodes)
               {
                  readResults.Add(
                     new ReadResultModel
                     {
                        bounds = atalaBarcode.BoundingRect,
                        value = atalaBarcode.DataString,
                        encoding = (Encoding)atalaBarcode.Symbology,
                        direction = (Direction)atalaBarcode.ReadDirection
                     }
                  );

               }
            }
         }
         return readResults;
      }
   }
}
