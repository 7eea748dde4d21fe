/*
 * Implements ISignatureSystem for SystemType.TopazTablet by driving the SigPlusGemView control
 * owned by the parent AcquisitionControl, and holds no signature data of its own.
 * InitializeSignatureSystem checks for the device through GemViewDeviceAccess and turns capture on
 * if it is present; most other methods do nothing until that check has passed. StartAcquisition
 * clears the view and raises StartAcquiring and then DoneAcquiring(true) at once, so the signature
 * is read later through SignatureData, IsSignatureValid or GetSignatureImage. DisplaySupport and
 * IsTabletPC are never set and stay false, and ShowText and ShowImage have no effect.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TopazTabletCapture;

namespace selbeVio.SignatureAcquisition
{
	public class TopazTabletCaptureSystem : ISignatureSystem
	{

		public bool SignatureSystemInitialized { get; private set; }
		public bool DisplaySupport { get; private set; }
		public selbeVio.SignatureAcquisition.Common.SystemType SignatureSystemType
		{
			get { return Common.SystemType.TopazTablet; }
		}

		public AcquisitionControl Parent { get; }

		public selbeVio.Common.ClientTools.LogFile Log { get; set; }

		public bool ShowLogo { get; set; }
		public bool ShowSignatureArea { get; set; }
		public bool IsTabletPC { get; }
		public string SignatureData
		{
			get { return Parent.SigPlusGemView.SigString; }
			set
			{
				// Blank or whitespace values are ignored, so an empty string cannot wipe a
				// signature already in the view.
				if (!string.IsNullOrWhiteSpace(value))
				{
					Parent.SigPlusGemView.SigString = value;
				}
			}
		}

		public event StartAcquiringEventHandler StartAcquiring;
		public event DoneAcquiringEventHandler DoneAcquiring;

		internal TopazTabletCaptureSystem(AcquisitionControl parent)
		{
			Parent = parent;
		}

		public void CancelAcquisition()
		{
			if (SignatureSystemInitialized)
			{
				Parent.SigPlusGemView.Clear();
				Parent.SigPlusGemView.SigCapture = false;
			}
		}

		public bool ConfigureSignatureSystem(string deviceSettingsPath)
		{
			// No configuration step is needed, so this always reports success.
			return true;
		}

		public string GetDescription(string deviceSettingsPath)
		{
			GemViewDeviceAccess gvda = new GemViewDeviceAccess();

			if(gvda.Present)
			{
				return gvda.ProductModelInfo;
			}
			return "Topaz Tablet Capture - GemView not detected.";
		}

		public Bitmap GetSignatureImage(System.Drawing.Rectangle area, int pagePixelWidth)
		{
			// Pen width scales with page width over area width and is truncated. For example,
			// pagePixelWidth 2000 and area width 500 give 4*4 = 16, while a ratio below 0.25
			// truncates to 0 and falls back to 2.
			short penWidth = (short)(4 * ((double)pagePixelWidth / area.Width));
			if (penWidth == 0)
				penWidth = 2;

			// Some capture devices will save signature
			// data encrypted which requires 'loading'
			// of signature data each time.
			short encMode = Parent.SigPlusGemView.SigPlusRCW.EncryptionMode;
			// Encryption is turned off for the read, and the finally block restores the original
			// mode even if rendering throws.
			if (encMode == 1)
				Parent.SigPlusGemView.SigPlusRCW.EncryptionMode = 0;

			System.Drawing.Bitmap signatureImage = null;

			// A separate SigPlus instance renders the bitmap from the view's signature string;
			// ClearTablet in the finally block clears only this instance, not the live view.
			SIGPLUSLib.SigPlus sigPlus = new SIGPLUSLib.SigPlusClass();

			try
			{
				sigPlus.InitSigPlus();

				sigPlus.SigString = Parent.SigPlusGemView.SigPlusRCW.SigString;
				sigPlus.JustifyMode = 4;
				sigPlus.JustifyX = 20;
				sigPlus.JustifyY = 20;
				sigPlus.ImageXSize = Convert.ToInt16(area.Width);
				sigPlus.ImageYSize = Convert.ToInt16(area.Height);
				sigPlus.ImagePenWidth = penWidth;
				sigPlus.ImageFileFormat = 0; //BMP

				sigPlus.BitMapBufferWrite();
				byte[] bufferBMP = sigPlus.GetBitmapBufferBytes();

				using (MemoryStream bmpStream = new MemoryStream(bufferBMP))
				{
					using (Bitmap bmp = new Bitmap(bmpStream))
					{
						// Cloned into a 32bpp ARGB bitmap so the result no longer depends on the
						// stream, which is closed when the using blocks end.
						signatureImage = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					}
				}

			}
			finally
			{
				sigPlus.BitMapBufferClose();
				sigPlus.ClearTablet();

				Parent.SigPlusGemView.SigPlusRCW.EncryptionMode = encMode;
			}
			return signatureImage;
		}

		public void InitializeSignatureSystem(System.Data.DataSet deviceSettings, bool simulateTablet = false)
		{


			GemViewDeviceAccess gvda = new GemViewDeviceAccess();
			// Device presence is the only check; neither deviceSettings nor simulateTablet is
			// used.
			SignatureSystemInitialized = gvda.Present;

			if (SignatureSystemInitialized)
			{
				Parent.SigPlusGemView.SigCapture = true;
			}

			Log?.Write((int)LogLevel.Diagnostic, $"Topaz Tablet Capture System initialized: {SignatureSystemInitialized}");

		}

		public bool IsSignatureValid()
		{
			// Any captured point counts as a valid signature; size and shape are not checked.
			if (Parent.SigPlusGemView.SigPlusRCW.NumberOfTabletPoints() > 0)
				return true;
			else
				return false;
		}

		public void ShowImage(DisplayParameters @params)
		{

		}

		public void ShowText(DisplayParameters @params)
		{

		}

		public void ShutDownSignatureSystem()
		{
			if (SignatureSystemInitialized)
			{
				Parent.SigPlusGemView.SigCapture = false;
			}
		}

		public void StartAcquisition()
		{
			if (SignatureSystemInitialized)
			{
				if (Parent.SigPlusGemView.SigCapture == false)
				{
					Parent.SigPlusGemView.SigCapture = true;
				}
				Parent.SigPlusGemView.Clear();
				StartAcquiring?.Invoke(this, new StartAcquiringEventArgs());
				// Raised straight after StartAcquiring with success, before anything has been
				// drawn on the pad.
				DoneAcquiring?.Invoke(this, new DoneAcquiringEventArgs(true));
			}
		}

		public void StartAcquisition(string[] displayText)
		{
			StartAcquisition();
		}

		/// <summary>
		/// Returns Rectangle.Empty when no device is detected; otherwise returns the device's
		/// working display area.
		/// </summary>
		public static Rectangle GetDisplayWorkingArea()
		{
			GemViewDeviceAccess gvda = new GemViewDeviceAccess();
			if (!gvda.Present)
			{
				return Rectangle.Empty;
			}
			return gvda.DisplayWorkingArea;
		}
	}
}
