namespace selbeVio.SignatureAcquisition
{
	[Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
	public partial class AcquisitionControl : System.Windows.Forms.UserControl
	{
		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			// Base disposal sits in finally so the control's window handle is released even if
			// disposing the components throws.
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private System.ComponentModel.Container components = null;
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AcquisitionControl));
			this.SigPlus = new AxSIGPLUSLib.AxSigPlus();
			this.SigPlusGemView = new TopazTabletCapture.SigPlusControlGV();
			this.Load += new System.EventHandler(this.AcquisitionControl_Load);
			this.SignaturePictureBox = new System.Windows.Forms.PictureBox();
			this.ControlPanel = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)this.SigPlus).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.SignaturePictureBox).BeginInit();
			this.ControlPanel.SuspendLayout();
			this.SuspendLayout();
			//
			//SigPlus
			//
			this.SigPlus.Enabled = true;
			this.SigPlus.Location = new System.Drawing.Point(13, 16);
			this.SigPlus.Name = "SigPlus";
			this.SigPlus.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("SigPlus.OcxState")));
			this.SigPlus.Size = new System.Drawing.Size(100, 50);
			this.SigPlus.TabIndex = 0;
			//
			//sigPlusControlGV1
			//
			this.SigPlusGemView.Location = new System.Drawing.Point(13, 16);
			this.SigPlusGemView.Name = "sigPlusControlGV1";
			this.SigPlusGemView.SigCapture = false;
			this.SigPlusGemView.SigString = "300D0A300D0A00000000000000010000000000000001000000000000000000000000000000000000";
			this.SigPlusGemView.Size = new System.Drawing.Size(100, 50);
			this.SigPlusGemView.TabIndex = 0;
			this.SigPlusGemView.TabStop = false;
			//
			//SignaturePictureBox
			//
			this.SignaturePictureBox.Location = new System.Drawing.Point(209, 16);
			this.SignaturePictureBox.Name = "SignaturePictureBox";
			this.SignaturePictureBox.Size = new System.Drawing.Size(100, 50);
			this.SignaturePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.SignaturePictureBox.TabIndex = 1;
			this.SignaturePictureBox.TabStop = false;
			//
			//ControlPanel
			//
			this.ControlPanel.Controls.Add(this.SigPlus);
			this.ControlPanel.Controls.Add(this.SigPlusGemView);
			this.ControlPanel.Controls.Add(this.SignaturePictureBox);
			this.ControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ControlPanel.Location = new System.Drawing.Point(0, 0);
			this.ControlPanel.Name = "ControlPanel";
			this.ControlPanel.Size = new System.Drawing.Size(360, 72);
			this.ControlPanel.TabIndex = 2;
			//
			//AcquisitionControl
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ControlPanel);
			this.Name = "AcquisitionControl";
			this.Size = new System.Drawing.Size(360, 72);
			((System.ComponentModel.ISupportInitialize)this.SigPlus).EndInit();
			((System.ComponentModel.ISupportInitialize)this.SignaturePictureBox).EndInit();
			this.ControlPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		/// <summary>
		/// All three capture surfaces share one location and size; the SignatureSystemType setter
		/// picks which one is visible and docked.
		/// </summary>
		internal AxSIGPLUSLib.AxSigPlus SigPlus;
		internal System.Windows.Forms.PictureBox SignaturePictureBox;
		internal System.Windows.Forms.Panel ControlPanel;
		internal TopazTabletCapture.SigPlusControlGV SigPlusGemView;
	}

}
