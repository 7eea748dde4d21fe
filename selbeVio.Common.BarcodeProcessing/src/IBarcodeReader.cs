using System.Collections.Generic;
using System.Drawing;

namespace selbeVio.Common.BarcodeProcessing
{
   /// <summary>
   /// Direction to read barcodes, can be masked for a combination of directions. 
   /// 
   /// NOTE: If None,  nothing is read. Of course
   /// 
   /// D1   D2   R1   R2
   /// 
   /// Horizontal barcodes (R1, R2) can only be read horizontally (D1, D2), and
   /// vertical barcodes (D1, D2) can only be read vertically
   ///
   /// </summary>
   public enum Direction
   {
      None = 0,
      LeftToRight = 1,
      TopToBottom = 2,
      RightToLeft = 4,
      BottomToTop = 8,
      /// <summary>
      /// All is 255, so it sets the eight low bits, not only the four named directions, and passes
      /// any extra engine direction bits through.
      /// </summary>
      All = 255
   }

   /// <summary>
   /// These are bit flags that can be combined; each named value keeps its engine bit position, for
   /// example Code128 is 8.
   /// </summary>
   public enum Encoding
   {
      None = 0,

      Code128 = 1 << 3,
      Code39 = 1 << 5,
      DataMatrix = 1 << 7,
      PDF417 = 1 << 15,
      QRCode = 1 << 20,

      /// <summary>
      /// All sets bits 0 through 26, so it covers the unnamed symbology bits too; for example, 1
      /// &lt;&lt; 27 gives 134217728, and minus 1 gives 134217727.
      /// </summary>
      All = (1 << 27) - 1
   }

   public interface IBarcodeReader
   {
      /// <summary>
      /// Get the scan direction, these may not all be supported for particular readers
      /// Typical default is to read all directions A bit expensive because of 4x scanning
      /// indcluding diagonals 
      /// </summary>
      Direction ScanDirection { get; set; }

      /// <summary>
      /// Get the encoding to scan for, this can be masked for a set of values
      /// </summary>
      Encoding BarcodeEncoding { get; set; }

      /// <summary>
      /// Scan an image for barcodes
      /// </summary>
      /// <param name="image">The image to scan</param>
      /// <returns>The list of barcodes scanned, maybe an empty list</returns>
      List<ReadResultModel> Read(Bitmap image);
   }
}
