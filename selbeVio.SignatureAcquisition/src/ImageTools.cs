/*
 * Static Atalasoft helpers that process a signature image: crop away a white border, threshold to
 * black and white, and scale to fit a target size. Each method that takes an AtalaImage consumes
 * it: it disposes the source and returns a new image, so callers must not use the argument
 * afterwards. The one exception is ResizeImage when it hands back the source unchanged. The Bitmap
 * overload of CropImage converts first and leaves the Bitmap itself undisposed.
 */
using System;
using System.Drawing;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Document;

namespace selbeVio.SignatureAcquisition
{
	internal class ImageTools
	{

		internal static AtalaImage CropImage(Bitmap sourceBitmap)
		{
			return CropImage(AtalaImage.FromBitmap(sourceBitmap));
		}

		internal static AtalaImage CropImage(AtalaImage sourceImage)
		{
			AutoCropCommand command = new AutoCropCommand();
			command.DelayedEval = false;
			command.BorderColor = Color.White;
			command.MaxNorm = 0;
			AtalaImage retImage = command.Apply(sourceImage).Image;
			sourceImage.Dispose();
			return retImage;
		}

		internal static AtalaImage ConvertImage(AtalaImage sourceImage)
		{
			SimpleThresholdCommand command = new Atalasoft.Imaging.ImageProcessing.Document.SimpleThresholdCommand();
			// Pixels are split at 127, about the midpoint of the 0 to 255 range.
			command.InputThreshold = 127;
			AtalaImage retImage = command.Apply(sourceImage).Image;
			sourceImage.Dispose();

			return retImage;
		}

		public static AtalaImage ResizeImage(AtalaImage sourceImage, Size toSize)
		{
			int newWidth = 0;
			int newHeight = 0;
			ResampleDocumentCommand command = new ResampleDocumentCommand();
			AtalaImage retImage = null;

			int oldHeight = sourceImage.Height;
			int oldWidth = sourceImage.Width;
			// Takes the smaller of the width and height ratios so the image fits inside toSize and
			// keeps its aspect ratio. For example, 400x100 into 200x80 gives ratios 0.5 and 0.8,
			// so the scale is 0.5 and the result is 200x50.
			double scale = toSize.Width / (double)oldWidth;

			// Select the smallest scale
			if (toSize.Height / (double)oldHeight < scale)
				scale = toSize.Height / (double)oldHeight;

			// Get the dimensions of the scaled image
			newWidth = System.Convert.ToInt32(oldWidth * scale);
			// Convert.ToInt32 rounds to the nearest whole number, so a side below half a pixel
			// becomes 0. In that case the source is returned as is and is not disposed.
			newHeight = System.Convert.ToInt32(oldHeight * scale);
			// if < 1 then dimensions are (0,0)
			if (newWidth == 0 | newHeight == 0)
				retImage = sourceImage;
			else
			{
				// Set rect. to be resampled
				command.SourceRect = new System.Drawing.Rectangle(0, 0, sourceImage.Width, sourceImage.Height);
				// Set new dimens.
				command.DestSize = new System.Drawing.Size(newWidth, newHeight);
				command.CutOff = 0;

				// Enlargements use the default method and reductions the high-quality one; a scale
				// of exactly 1 takes the high-quality path.
				if (scale > 1)
					command.DocumentMethod = ResampleDocumentMethod.Default;
				else
					command.DocumentMethod = ResampleDocumentMethod.HighQuality;

				// get scaled image
				retImage = command.Apply(sourceImage).Image;
				sourceImage.Dispose();
			}
			return retImage;
		}
	}
}
