/*
 * Hosts one of three signature-capture back ends inside a single WinForms user control and
 * forwards calls to whichever ISignatureSystem is selected. Setting SignatureSystemType builds
 * that back end, shows its matching child control docked to fill, and copies ShowLogo,
 * ShowSignatureArea and Log into it, so those three must be set before the type to take effect.
 * The type must be set, directly or through InitializeSignatureSystem or ConfigureSignatureSystem,
 * before forwarding methods such as StartAcquisition are called, because they use the back end
 * without a null check. Back-end start and done events come back out through this control's own
 * events, and on load the control hooks its parent form's Closing event to clear the pad.
 */
using selbeVio.Common.ClientTools;
using selbeVio.SignatureAcquisition.Common;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace selbeVio.SignatureAcquisition
{
	public partial class AcquisitionControl : UserControl
	{

		/// <summary>
		/// The last type assigned; it is kept even when the switch in the setter creates no back
		/// end for it.
		/// </summary>
		private SystemType mSignatureSystemType;
		/// <summary>
		/// The back end chosen by SignatureSystemType; it is null until a type with a matching case
		/// is set.
		/// </summary>
		private ISignatureSystem mSignatureSystem;
		/// <summary>
		/// The first Form found above this control at load time; it holds the Closing subscription
		/// that ParentClosing removes.
		/// </summary>
		private Form mParentForm;

		public AcquisitionControl()
		{
			InitializeComponent();
		}

		#region Properties

		/// <summary>
		/// False while no signature system type has been set.
		/// </summary>
		public bool SignatureSystemInitialized
		{
			// Also false when a back end exists but reports that it failed to initialize, for
			// example TopazTabletCaptureSystem when no device is present.
			get { return (mSignatureSystem != null) && mSignatureSystem.SignatureSystemInitialized; }
		}

		public bool DisplaySupport
		{
			get { return mSignatureSystem.DisplaySupport; }
		}

		public string SignatureData
		{
			get
			{
				// Returns an empty string rather than null when there is no back end, so callers
				// can test the length directly.
				if (mSignatureSystem != null)
					return mSignatureSystem.SignatureData;
				return string.Empty;
			}
			set
			{
				// Without a back end the assigned value is silently dropped.
				if (mSignatureSystem != null)
					mSignatureSystem.SignatureData = value;
			}
		}

		public SystemType SignatureSystemType
		{
			get { return mSignatureSystemType; }
			set
			{
				mSignatureSystemType = value;
				// The previous back end is dropped before the switch, so an enum value with no
				// case leaves mSignatureSystem null.
				if (mSignatureSystem != null)
					mSignatureSystem = null;

				// Each case makes one display control visible and docked to fill the panel and
				// hides the other two, because the designer places all three at the same location.
				switch (mSignatureSystemType)
				{
					case SystemType.Topaz:
						WriteToLog((int)LogLevel.Diagnostic, "Setting signature system type to Topaz");
						mSignatureSystem = new TopazSignatureSystem(this);
						SignaturePictureBox.Visible = false;
						SigPlusGemView.Visible = false;
						SigPlus.Visible = true;
						SigPlus.Dock = DockStyle.Fill;

						break;

					case SystemType.Verifast:
						WriteToLog((int)LogLevel.Diagnostic, "Setting signature system type to Verifast");
						mSignatureSystem = new VerifastSignatureSystem(this);
						SignaturePictureBox.Visible = true;
						SigPlusGemView.Visible = false;
						SigPlus.Visible = false;
						SignaturePictureBox.Dock = DockStyle.Fill;
						break;
					case SystemType.TopazTablet:
						WriteToLog((int)LogLevel.Diagnostic, "Setting signature system type to Topaz Tablet");
						mSignatureSystem = new TopazTabletCaptureSystem(this);
						SignaturePictureBox.Visible = false;
						SigPlus.Visible = false;
						SigPlusGemView.Visible = true;
						SigPlusGemView.Dock = DockStyle.Fill;
						break;
				}
				// Settings are copied only at this moment, so later changes to ShowLogo,
				// ShowSignatureArea or Log do not reach the back end until the type is set again.
				if (mSignatureSystem != null)
				{
					mSignatureSystem.ShowLogo = ShowLogo;
					mSignatureSystem.ShowSignatureArea = ShowSignatureArea;
					mSignatureSystem.Log = Log;
					// Back-end events go through StartAcquiring and DoneAcquiring below, which
					// re-raise them with the back end as the sender.
					mSignatureSystem.StartAcquiring += StartAcquiring;
					mSignatureSystem.DoneAcquiring += DoneAcquiring;
				}
			}
		}

		public bool IsTabletPC
		{
			get { return (mSignatureSystem != null) && mSignatureSystem.IsTabletPC; }
		}

		public bool ShowLogo { get; set; }

		public bool ShowSignatureArea { get; set; }

		/// <summary>
		/// When true, InitializeSignatureSystem takes the simulation path and gives the back end an
		/// empty DataSet.
		/// </summary>
		public bool SimulateTablet { get; set; }

		/// <summary>
		/// Shared with each back end when the type is set; WriteToLog writes nothing while this is
		/// null.
		/// </summary>
		public LogFile Log { get; set; }

		#endregion

		#region Events

		public event StartAcquiringEventHandler SignatureSystem_StartAcquiring;
		public event DoneAcquiringEventHandler SignatureSystem_DoneAcquiring;

		/// <summary>
		/// Attached to each back end's StartAcquiring event; it passes the original sender through,
		/// so subscribers see the back end rather than this control.
		/// </summary>
		public void StartAcquiring(object sender, StartAcquiringEventArgs args)
		{
			if (SignatureSystem_StartAcquiring != null)
				SignatureSystem_StartAcquiring(sender, args);
		}

		public void DoneAcquiring(object sender, DoneAcquiringEventArgs args)
		{
			if (SignatureSystem_DoneAcquiring != null)
				SignatureSystem_DoneAcquiring(sender, args);
		}

		/// <summary>
		/// Walks up the Parent chain to the first Form; if the control is not inside a form,
		/// nothing is hooked.
		/// </summary>
		public void AcquisitionControl_Load(System.Object sender, System.EventArgs e)
		{
			Control parent = Parent;
			while ((parent != null))
			{
				if (parent is Form)
				{
					mParentForm = (Form)parent;
					mParentForm.Closing += ParentClosing;
					break;
				}
				parent = parent.Parent;
			}
		}
		#endregion

		/// <summary>
		/// Runs when the hosting form closes. For the two SigPlus-based types it clears the pad and
		/// stops capture, then it unsubscribes so it runs once per subscription.
		/// </summary>
		private void ParentClosing(System.Object sender, System.EventArgs e)
		{
			//clear the pad before worrying about anything else...
			if (SignatureSystemInitialized && SignatureSystemType == SystemType.Topaz)
			{
				SigPlus.ClearTablet();
				// Called only after the pad has been cleared, so capture stops on an empty pad.
				SigPlus.TabletState = 0;
			}
			if (SignatureSystemInitialized && SignatureSystemType == SystemType.TopazTablet)
			{
				SigPlusGemView.Clear();
				SigPlusGemView.SigCapture = false;
			}

			mParentForm.Closing -= ParentClosing;
		}

		/// <summary>
		/// The real path does nothing when the settings file is missing, so the type and back end
		/// can stay unset after this call.
		/// </summary>
		public void InitializeSignatureSystem(string deviceSettingsPath)
		{
			if (!SimulateTablet)
			{
				InitializeAcquisitionControl(deviceSettingsPath);
			}
			else
			{
				FakeInitializeAcquisitionControl(deviceSettingsPath);
			}
		}

		public bool ConfigureSignatureSystem(string deviceSettingsPath)
		{
			// The type is read from the path here, and setting it replaces any existing back end,
			// which discards that back end's state and initialization.
			SignatureSystemType = SignatureDeviceTools.GetSignatureSystemType(deviceSettingsPath);
			return mSignatureSystem.ConfigureSignatureSystem(deviceSettingsPath);
		}

		public void StartAcquisition()
		{
			StartAcquisition(null);
		}

		public void StartAcquisition(string[] displayText)
		{
			// A null array selects the back end's parameterless overload.
			if (displayText == null)
				mSignatureSystem.StartAcquisition();
			else
				mSignatureSystem.StartAcquisition(displayText);
		}

		public void CancelAcquisition()
		{
			mSignatureSystem.CancelAcquisition();
		}

		public bool IsSignatureValid()
		{
			return mSignatureSystem.IsSignatureValid();
		}

		public void ShutdowmSignatureSystem()
		{
			mSignatureSystem.ShutDownSignatureSystem();
		}

		public void ShowText(DisplayParameters @params)
		{
			if (mSignatureSystem != null)
			{
				if (SignatureSystemType == SystemType.Topaz && !string.IsNullOrEmpty(@params.Text))
				{
					// The Topaz back end gets only the first line. The split accepts both the
					// platform newline and a bare LF, so "A\r\nB" and "A\nB" both become "A". The
					// caller's DisplayParameters object is changed in place.
					@params.Text = @params.Text.Split(new string[] { System.Environment.NewLine, "\n" }, System.StringSplitOptions.None)[0];
				}
				mSignatureSystem.ShowText(@params);
			}
		}

		public void ShowImage(DisplayParameters @params)
		{
			if (mSignatureSystem != null)
				mSignatureSystem.ShowImage(@params);
		}

		public Bitmap GetSignatureImage(System.Drawing.Rectangle area, int pagePixelWidth)
		{
			return mSignatureSystem.GetSignatureImage(area, pagePixelWidth);
		}

		/// <summary>
		/// Renders text centred on a new white bitmap the size of the picture box, lowers the font
		/// size until the text fits, then replaces the picture box image.
		/// </summary>
		public void DrawStringOnPictureBox(string text)
		{
			float fontSize = 72;
			// The margin: the measured text must be at most the box size minus 4 in each
			// dimension.
			float pixelsLESS = 4;
			string fontName = "Arial";
			Color backgroundColor = Color.White;
			Color textColor = Color.CornflowerBlue;
			System.Drawing.Imaging.PixelFormat pixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
			StringFormat format = new StringFormat();
			// A large layout box, so MeasureString reports the text's natural size and wraps only
			// beyond 1000 units instead of at the picture box width.
			SizeF layoutSize = new SizeF(1000, 1000);
			SizeF stringSize = new SizeF();
			Font font = null;

			Bitmap bitmap = new Bitmap(SignaturePictureBox.Width, SignaturePictureBox.Height, pixelFormat);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.Clear(backgroundColor);
			// We use the world unit for the initial measuring below, first
			// set the font size for measuring into the rendering font.
			font = new Font(fontName, fontSize, FontStyle.Regular, GraphicsUnit.World);

			// Now we can measure the string size
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			stringSize = graphics.MeasureString(text, font, layoutSize, format);

			// Width is fitted first and the size drops by 1 each step. For example, in a box 360
			// wide, text that measures 400 at size 72 keeps shrinking until it measures at most
			// 356.
			while (stringSize.Width > SignaturePictureBox.Width - pixelsLESS)
			{
				fontSize -= 1;
				font.Dispose();
				font = new Font(fontName, fontSize, FontStyle.Regular, GraphicsUnit.World);
				stringSize = graphics.MeasureString(text, font, layoutSize, format);
			}

			// A second pass for height that continues from the size the width pass reached.
			while (stringSize.Height > SignaturePictureBox.Height - pixelsLESS)
			{
				fontSize -= 1;
				font.Dispose();
				font = new Font(fontName, fontSize, FontStyle.Regular, GraphicsUnit.World);
				stringSize = graphics.MeasureString(text, font, layoutSize, format);
			}

			// Now redraw the string
			using (SolidBrush brush = new SolidBrush(textColor))
				graphics.DrawString(text, font, brush, SignaturePictureBox.Width / 2f, SignaturePictureBox.Height / 2f, format);

			// Add the bitmap to the pagebox image
			if (SignaturePictureBox.Image != null)
				SignaturePictureBox.Image.Dispose();
			// The old image is disposed before the new bitmap is assigned; the bitmap then belongs
			// to the picture box and is not disposed here.
			SignaturePictureBox.Image = bitmap;
			graphics.Dispose();
			font.Dispose();
			format.Dispose();
		}

		public string GetDescription(string deviceSettingsPath)
		{
			return mSignatureSystem.GetDescription(deviceSettingsPath);
		}

		#region System Functions

		/// <summary>
		/// Reads the settings XML into a DataSet and sets the type from it, which creates the back
		/// end, then initializes that back end with the same data. A missing file leaves everything
		/// unchanged.
		/// </summary>
		private void InitializeAcquisitionControl(string deviceSettingsPath)
		{
			if (File.Exists(deviceSettingsPath))
			{
				System.Data.DataSet ds = new System.Data.DataSet();
				ds.ReadXml(deviceSettingsPath);

				SignatureSystemType = SignatureDeviceTools.GetSignatureSystemType(ds);
				mSignatureSystem.InitializeSignatureSystem(ds, false);

				ds.Dispose();
			}
		}

		/// <summary>
		/// The simulation path. The type comes from the file when it exists and otherwise defaults
		/// to SystemType.Topaz. The back end is then initialized with an empty DataSet and
		/// simulateTablet set to true, so no device settings reach it.
		/// </summary>
		private void FakeInitializeAcquisitionControl(string deviceSettingsPath)
		{
			if (File.Exists(deviceSettingsPath))
			{
				System.Data.DataSet ds = new System.Data.DataSet();
				ds.ReadXml(deviceSettingsPath);

				SignatureSystemType = SignatureDeviceTools.GetSignatureSystemType(ds);
			}
			else
			{
				SignatureSystemType = SystemType.Topaz;
			}

			mSignatureSystem.InitializeSignatureSystem(new System.Data.DataSet(), true);
		}

		#endregion
		/// <summary>
		/// Prefixes every message with "(Signature Acquisition) " and writes nothing while Log is
		/// null.
		/// </summary>
		internal void WriteToLog(int level, string message)
		{
			if (Log != null)
				Log.Write(level, string.Concat("(Signature Acquisition) ", message));
		}
	}
}
