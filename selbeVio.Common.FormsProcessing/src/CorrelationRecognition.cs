/*
 * Finds where a small template image (a page mark) appears inside a region of a page bitmap, using
 * the LEADTOOLS correlation command. LocateFormPageMarks decodes the mark image from its stored
 * bytes and wraps the page in a RasterImage. RunCorrelationCommand then searches a cropped copy of
 * the search region and maps each hit back to page coordinates. A single Point.Empty in the result
 * means that nothing was found.
 */
using selbeVio.Common.FormLibrary.Models;
using Leadtools;
using Leadtools.ImageProcessing.Core;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace selbeVio.Common.FormsProcessing
{
    public class CorrelationRecognition
    {

        #region --Constructors--
        
        /// <summary>
        /// Uses the same defaults that CorrelationSettings declares: threshold 90 and a step of 1
        /// pixel in each direction.
        /// </summary>
        public CorrelationRecognition()
        { 
            Settings = new CorrelationSettings();
            Settings.Threshold = 90;
            Settings.XStep = 1;
            Settings.YStep = 1;

            //  No further action necessary
        }

        /// <summary>
        /// Copies the three values into a new settings object, so later changes to the caller's
        /// object do not reach this instance; a null argument throws.
        /// </summary>
        public CorrelationRecognition(CorrelationSettings settings)
        {
            RasterSupport.Unlock(RasterSupportType.Document, "YOUR_LEADTOOLS_UNLOCK_KEY");
            Settings = new CorrelationSettings();
            Settings.Threshold = settings.Threshold;
            Settings.XStep = settings.XStep;
            Settings.YStep = settings.YStep;
        }

        #endregion

        #region --Properties--

        public CorrelationSettings Settings { get; set; }
        #endregion

        #region --Public Methods--

        public Point[] LocateFormPageMarks(Bitmap sourceImage, FormPageMarkModel pageMark, int matchPoints)
        {
            if (pageMark.selbevioerImage == null)
            {
                // A mark with no stored image gives the same one-element, empty-point result as a
                // failed search, so callers need only one test for "not found".
                return new Point[] { Point.Empty };
            }
            Point[] foundPoints;
            using (MemoryStream ms = new MemoryStream(pageMark.selbevioerImage))
            {
                using (Image glyph = Image.FromStream(ms))
                using (RasterImage sourceRaster = new RasterImage(sourceImage))
                {
                    // The search runs while the decoded glyph and the page raster are still in
                    // scope; both are disposed as soon as the call returns.
                    foundPoints = RunCorrelationCommand(sourceRaster, glyph, pageMark.searchRegion, matchPoints);
                }
            }
            return foundPoints;
        }


        #endregion

        #region --Private Methods--
        
        private Point[] RunCorrelationCommand(RasterImage sourceImage, Image glyph, Rectangle searchRegion, int matchPoints)
        {
            Point[] returnPoints = new Point[] { Point.Empty };
            // Caps the number of hits collected; the command writes its hits into this array,
            // which is read back after Run.
            Point[] testPoints = new Point[matchPoints];

            CorrelationCommand command = new CorrelationCommand();
            command.Threshold = Settings.Threshold;
            command.XStep = Settings.XStep;
            command.YStep = Settings.YStep;
            command.Points = testPoints;
            command.CorrelationImage = new RasterImage(glyph);

            // Searching a crop of the search region limits the work to that area; coordinates
            // reported for the crop are relative to its top-left corner.
            RasterImage clone = sourceImage.Clone(searchRegion);

            command.Run(clone);

            if (command.NumberOfPoints > 0)
            {
                returnPoints = new Point[command.NumberOfPoints];
                for (int i = 0; i <= command.NumberOfPoints - 1; i++)
                {
                    // Shifts crop-relative hits to page coordinates; for example, a region at
                    // (100, 50) with a hit at (3, 4) gives (103, 54).
                    returnPoints[i] = new Point(searchRegion.X + testPoints[i].X, searchRegion.Y + testPoints[i].Y);
                }
            }

            //  Clear arrays
            Array.Clear(testPoints, 0, testPoints.Length);

            //  Dispose clone and mark images
            clone.Dispose();
            command.CorrelationImage.Dispose();

            return returnPoints;
        }



        #endregion


        #region --Classes--
        
        /// <summary>
        /// Threshold is handed to the correlation command as its match threshold; XStep and YStep
        /// set how far the search moves between positions.
        /// </summary>
        public class CorrelationSettings
        {
            public int Threshold = 90;
            public int XStep = 1;
            public int YStep = 1;
        }

        #endregion

    }
}
