using System.Drawing;

namespace selbeVio.Common.BarcodeProcessing
{

   /// <summary>
   /// Barcode Model
   /// We represent the barcode as a rectangle with a direction of reading, value, and format (encoding)
   /// </summary>
   public class ReadResultModel
   {
      /// <summary>
      /// What is the bounding rectangle for this barcode? (in pixels)
      /// </summary>
      public Rectangle bounds { get; set; }

      /// <summary>
      /// What is the encoding scheme used? 
      /// </summary>
      public Encoding encoding { get; set; }

      /// <summary>
      /// What direction was the text read?
      /// </summary>
      public Direction direction { get; set; }

      /// <summary>
      /// What was the string that was read?
      /// </summary>
      public string value { get; set; }
   }
}
