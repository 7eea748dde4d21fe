using System;
using System.Linq;

using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing.Document;
namespace selbeVio.Common.ImageProcessing
{
    /// <summary>
    /// Contains different methods to cleanup and prepare a image.
    /// </summary>
    public class ImageCleanup
    {
        /// <summary>
        /// the angle this method looks for.
        /// </summary>
        private const int mDeskewLimitAngleLowQuality = 10;

        /// <summary>
        /// Indicates the measurement precision of the rotation angle.
        /// </summary>
        private const int mDeskewPrecisionLowQuality = 1;

        /// <summary>
        /// Specifies a peak fit coverage perimeter to be used for measurement.
        /// </summary>
        private const int mDeskewCoverageLowQuality = 5;

        /// <summary>
        /// When true, outlining boundaries will be extracted for each particle.
        /// </summary>
        private const bool mDeskewExtractBoundaryLowQuality = false;

        /// <summary>
        /// the angle this method looks for.
        /// </summary>
        private const int mDeskewLimitAngleMediumQuality = 20;

        /// <summary>
        /// Indicates the measurement precision of the rotation angle.
        /// </summary>
        private const int mDeskewPrecisionMediumQuality = 2;

        /// <summary>
        /// Specifies a peak fit coverage perimeter to be used for measurement.
        /// </summary>
        private const int mDeskewCoverageMediumQuality = 15;

        /// <summary>
        /// When true, outlining boundaries will be extracted for each particle.
        /// </summary>
        private const bool mDeskewExtractBoundaryMediumQuality = false;

        /// <summary>
        /// the angle this method looks for.
        /// </summary>
        private const int mDeskewLimitAngleHighQuality = 30;

        /// <summary>
        /// Indicates the measurement precision of the rotation angle.
        /// </summary>
        private const int mDeskewPrecisionHighQuality = 4;

        /// <summary>
        /// Specifies a peak fit coverage perimeter to be used for measurement.
        /// </summary>
        private const int mDeskewCoverageHighQuality = 50;

        /// <summary>
        /// When true, outlining boundaries will be extracted for each particle.
        /// </summary>
        private const bool mDeskewExtractBoundaryHighQuality = false;

        /// <summary>
        /// Border removal tolerance per quality level. RemoveBorders steps down from 20 to 10 to 0
        /// when a pass collapses the image, so these values should stay on that ladder.
        /// </summary>
        private const int mBorderToleranceLowQuality = 0;

        private const int mBorderToleranceMediumQuality = 10;

        private const int mBorderToleranceHighQuality = 20;

        /// <summary>
        /// Executes all cleanup activities.
        /// </summary>
        /// <param name="imageContent">Image that will be processed.</param>
        /// <param name="quality">Quality you are trying to achieve with your settings.</param>
        public void Cleanup(ref AtalaImage imageContent, CleanupQuality quality)
        {
            // Order matters: speckles are removed before skew is measured, and borders are trimmed
            // last, after deskew cropping has changed the edges.
            this.Despeckle(ref imageContent, quality);
            this.Deskew(ref imageContent, quality);
            this.RemoveBorders(ref imageContent, quality);
        }

        /// <summary>
        /// Replaces imageContent with the despeckled image when the pixel format is supported;
        /// otherwise leaves it untouched. The quality level is not used here.
        /// </summary>
        private void Despeckle(ref AtalaImage imageContent, CleanupQuality quality) {
            //** Perform the Despeckle operation.
            DocumentDespeckleCommand despeckleCmdObj = new DocumentDespeckleCommand();

            if (despeckleCmdObj.IsPixelFormatSupported(imageContent.PixelFormat))
            {
                ImageResults results = despeckleCmdObj.Apply(imageContent);

                // When the command returned a new image, the old one is disposed and the reference
                // swapped, so the caller ends up owning only the result.
                if (!results.IsImageSourceImage)
                {
                    imageContent.Dispose();
                    imageContent = results.Image;
                }
            }
        }

        private void Deskew(ref AtalaImage imageContent, CleanupQuality quality)
        {
            // An undefined quality value falls through with zeros, which builds the deskew command
            // with precision 0 and limit angle 0.
            int limitAngle = 0;
            int precision = 0;
            int coverage = 0;
            bool extractBoundary = false;
            switch (quality)
            {
                case CleanupQuality.Low:
                    limitAngle = mDeskewLimitAngleLowQuality;
                    precision = mDeskewPrecisionLowQuality;
                    coverage = mDeskewCoverageLowQuality;
                    extractBoundary = mDeskewExtractBoundaryLowQuality;
                    break;
                case CleanupQuality.Medium:
                    limitAngle = mDeskewLimitAngleMediumQuality;
                    precision = mDeskewPrecisionMediumQuality;
                    coverage = mDeskewCoverageMediumQuality;
                    extractBoundary = mDeskewExtractBoundaryMediumQuality;
                    break;
                case CleanupQuality.High:
                    limitAngle = mDeskewLimitAngleHighQuality;
                    precision = mDeskewPrecisionHighQuality;
                    coverage = mDeskewCoverageHighQuality;
                    extractBoundary = mDeskewExtractBoundaryHighQuality;
                    break;
            }

            //** Perform the AutoDeskew operation.
            AutoDeskewCommand autoDeskewCmdObj = new AutoDeskewCommand(precision, limitAngle);

            // Unsupported pixel formats are skipped silently and the image is left as it was.
            if (autoDeskewCmdObj.SupportedPixelFormats.Contains(imageContent.PixelFormat))
            {
                autoDeskewCmdObj.ExtractBoundary = extractBoundary;
                autoDeskewCmdObj.Coverage = coverage;
                autoDeskewCmdObj.CropMode = AutoDeskewCropMode.CropDeskewedImage;

                ImageResults results = autoDeskewCmdObj.Apply(imageContent);

                if (!results.IsImageSourceImage)
                {
                    imageContent.Dispose();
                    imageContent = results.Image;
                }
            }
        }

        private void RemoveBorders(ref AtalaImage imageContent, CleanupQuality quality)
        {
            int tolerance = 0;
            switch (quality)
            {
                case CleanupQuality.Low:                    
                    tolerance = mBorderToleranceLowQuality;
                    break;
                case CleanupQuality.Medium:
                    tolerance = mBorderToleranceMediumQuality;
                    break;
                case CleanupQuality.High:
                    tolerance = mBorderToleranceHighQuality;
                    break;
            }

            // Tolerance from the quality level; the last argument is passed as true. An undefined
            // quality value gives tolerance 0.
            BorderRemovalCommand cmdObject = new BorderRemovalCommand(BorderRemovalEdges.All, tolerance, true);
            
            ImageResults results;
            AtalaImage tempImage = null;
            if (cmdObject.IsPixelFormatSupported(imageContent.PixelFormat))
            {
                // Repeats border removal until the result is more than 1x1. Each failed pass
                // lowers the tolerance, for example 20, then 10, then 0, and gives up at 0,
                // leaving imageContent unchanged.
                do
                {
                    //** If the command is an in-place command, then use a clone of the imageContent
                    //** otherwise simply use it.
                    if (cmdObject.InPlaceProcessing)
                        tempImage = (AtalaImage)imageContent.Clone();
                    else
                        tempImage = imageContent;

                    results = cmdObject.Apply(tempImage);

                    // A 1x1 result means the command treated the whole page as border.
                    if (results.Image.Width == 1 && results.Image.Height == 1)
                    {
                        results.Image.Dispose();
                        results.Image = null;
                        // Only 20, 10 and 0 take a step. Any other tolerance leaves the image null
                        // with nothing changed, so the loop would repeat forever.
                        if (cmdObject.Tolerance == mBorderToleranceHighQuality)
                            cmdObject.Tolerance = mBorderToleranceMediumQuality;
                        else if (cmdObject.Tolerance == mBorderToleranceMediumQuality)
                            cmdObject.Tolerance = mBorderToleranceLowQuality;
                        else if (cmdObject.Tolerance == mBorderToleranceLowQuality)
                            return;
                    }
                } while (results.Image == null);

                // The input is disposed even when a clone was processed. The caller then holds
                // only the trimmed result.
                imageContent.Dispose();
                imageContent = results.Image;
            }
            
        }

    }

    /// <summary>
    /// Quality settings representing the levels supported by the API.
    /// </summary>
    public enum CleanupQuality 
    { 
        /// <summary>
        /// Low quality. Use this when speed is necessary or image is already of sufficient quality.
        /// </summary>
        Low = 1, 

        /// <summary>
        /// A compromise between quality and speed.
        /// </summary>
        Medium = 2, 

        /// <summary>
        /// High quality cleanup.  Useful if image is extremely skewed or otherwise in lower-quality.  May take longer than desired.
        /// </summary>
        High = 3 
    }
}
