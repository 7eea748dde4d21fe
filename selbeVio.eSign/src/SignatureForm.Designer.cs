namespace selbeVio.eSign
{
    partial class SignatureForm
    {
        private System.ComponentModel.IContainer components = null;

        internal System.Windows.Forms.Label TitleLabel;
        internal System.Windows.Forms.Panel SignaturePanel;
        internal System.Windows.Forms.Label InstructionLabel;
        internal System.Windows.Forms.ToolStripContainer MainToolStripContainer;
        internal System.Windows.Forms.ToolStrip MainToolStrip;
        internal System.Windows.Forms.ToolStripButton SkipToolStripButton;
        internal System.Windows.Forms.ToolStripButton EraseToolStripButton;
        internal System.Windows.Forms.ToolStripButton CancelToolStripButton;
        internal System.Windows.Forms.ToolStripSeparator ToolStripSeparator1;
        internal System.Windows.Forms.ToolStripSeparator ToolStripSeparator2;
        internal System.Windows.Forms.ToolStripDropDownButton SignerToolStripButton;
        internal System.Windows.Forms.ToolStripButton TabletToolStripButton;
        internal System.Windows.Forms.CheckBox AddDateStampCheckBox;
        internal AxSIGPLUSLib.AxSigPlus SaveImageSigPlus;
        internal selbeVio.SignatureAcquisition.AcquisitionControl AcquisitionControl1;
        internal System.Windows.Forms.Button AcceptSignatureButton;
        internal System.Windows.Forms.PictureBox signaturePictureBox;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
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

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignatureForm));
            this.TitleLabel = new System.Windows.Forms.Label();
            this.SignaturePanel = new System.Windows.Forms.Panel();
            this.AcquisitionControl1 = new selbeVio.SignatureAcquisition.AcquisitionControl();
            this.InstructionLabel = new System.Windows.Forms.Label();
            this.MainToolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.AcceptSignatureButton = new System.Windows.Forms.Button();
            this.SaveImageSigPlus = new AxSIGPLUSLib.AxSigPlus();
            this.AddDateStampCheckBox = new System.Windows.Forms.CheckBox();
            this.MainToolStrip = new System.Windows.Forms.ToolStrip();
            this.SignerToolStripButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.ToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.SkipToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.EraseToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.ToolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.CancelToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.TabletToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.signaturePictureBox = new System.Windows.Forms.PictureBox();
            this.SignaturePanel.SuspendLayout();
            this.MainToolStripContainer.ContentPanel.SuspendLayout();
            this.MainToolStripContainer.TopToolStripPanel.SuspendLayout();
            this.MainToolStripContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SaveImageSigPlus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.signaturePictureBox)).BeginInit();
            this.MainToolStrip.SuspendLayout();
            this.SuspendLayout();
            //
            // TitleLabel
            //
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.BackColor = System.Drawing.SystemColors.Control;
            this.TitleLabel.Location = new System.Drawing.Point(12, 10);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(259, 16);
            this.TitleLabel.TabIndex = 0;
            this.TitleLabel.Text = "Please sign the document using the signature pad.";
            //
            // SignaturePanel
            //
            this.SignaturePanel.BackColor = System.Drawing.SystemColors.Control;
            this.SignaturePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.SignaturePanel.Controls.Add(this.AcquisitionControl1);
            this.SignaturePanel.Controls.Add(this.signaturePictureBox);
            this.SignaturePanel.Location = new System.Drawing.Point(12, 47);
            this.SignaturePanel.Name = "SignaturePanel";
            this.SignaturePanel.Size = new System.Drawing.Size(384, 147);
            this.SignaturePanel.TabIndex = 5;
            //
            // AcquisitionControl1
            //
            this.AcquisitionControl1.Location = new System.Drawing.Point(0, 0);
            this.AcquisitionControl1.Log = null;
            this.AcquisitionControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.AcquisitionControl1.Name = "AcquisitionControl1";
            this.AcquisitionControl1.ShowLogo = false;
            this.AcquisitionControl1.ShowSignatureArea = false;
            this.AcquisitionControl1.SignatureData = "300D0A300D0A00000000000000000000000000000000000000000000000000000000000000000000";
            this.AcquisitionControl1.SignatureSystemType = selbeVio.SignatureAcquisition.Common.SystemType.Topaz;
            this.AcquisitionControl1.Size = new System.Drawing.Size(380, 143);
            this.AcquisitionControl1.TabIndex = 0;
            //
            // signaturePictureBox
            //
            this.signaturePictureBox.Location = new System.Drawing.Point(0, 0);
            this.signaturePictureBox.Name = "signaturePictureBox";
            this.signaturePictureBox.Size = new System.Drawing.Size(720, 144);
            this.signaturePictureBox.TabIndex = 0;
            this.signaturePictureBox.TabStop = false;
            this.signaturePictureBox.Visible = false;
            this.signaturePictureBox.BackColor = System.Drawing.Color.White;
            //
            // InstructionLabel
            //
            this.InstructionLabel.AutoSize = true;
            this.InstructionLabel.Location = new System.Drawing.Point(12, 26);
            this.InstructionLabel.Name = "InstructionLabel";
            this.InstructionLabel.Size = new System.Drawing.Size(242, 16);
            this.InstructionLabel.TabIndex = 7;
            this.InstructionLabel.Text = "The signature will be shown in the space below.";
            //
            // MainToolStripContainer
            //
            this.MainToolStripContainer.BottomToolStripPanelVisible = false;
            this.MainToolStripContainer.ContentPanel.AutoScroll = true;
            this.MainToolStripContainer.ContentPanel.Controls.Add(this.AcceptSignatureButton);
            this.MainToolStripContainer.ContentPanel.Controls.Add(this.SaveImageSigPlus);
            this.MainToolStripContainer.ContentPanel.Controls.Add(this.AddDateStampCheckBox);
            this.MainToolStripContainer.ContentPanel.Controls.Add(this.InstructionLabel);
            this.MainToolStripContainer.ContentPanel.Controls.Add(this.SignaturePanel);
            this.MainToolStripContainer.ContentPanel.Controls.Add(this.TitleLabel);
            this.MainToolStripContainer.ContentPanel.Size = new System.Drawing.Size(406, 233);
            this.MainToolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainToolStripContainer.LeftToolStripPanelVisible = false;
            this.MainToolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.MainToolStripContainer.Name = "MainToolStripContainer";
            this.MainToolStripContainer.RightToolStripPanelVisible = false;
            this.MainToolStripContainer.Size = new System.Drawing.Size(406, 280);
            this.MainToolStripContainer.TabIndex = 8;
            this.MainToolStripContainer.Text = "ToolStripContainer1";
            this.MainToolStripContainer.TopToolStripPanel.Controls.Add(this.MainToolStrip);
            //
            // AcceptSignatureButton
            //
            this.AcceptSignatureButton.BackColor = System.Drawing.Color.YellowGreen;
            this.AcceptSignatureButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AcceptSignatureButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.AcceptSignatureButton.Font = new System.Drawing.Font("Trebuchet MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AcceptSignatureButton.ForeColor = System.Drawing.Color.DarkGreen;
            this.AcceptSignatureButton.Image = selbeVio.eSign.Properties.Resources.complete;
            this.AcceptSignatureButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.AcceptSignatureButton.Location = new System.Drawing.Point(0, 199);
            this.AcceptSignatureButton.Name = "AcceptSignatureButton";
            this.AcceptSignatureButton.Size = new System.Drawing.Size(406, 34);
            this.AcceptSignatureButton.TabIndex = 10;
            this.AcceptSignatureButton.Text = "Accept";
            this.AcceptSignatureButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.AcceptSignatureButton.UseVisualStyleBackColor = false;
            this.AcceptSignatureButton.Click += new System.EventHandler(this.AcceptSignatureButton_Click);
            //
            // SaveImageSigPlus
            //
            this.SaveImageSigPlus.Enabled = true;
            this.SaveImageSigPlus.Location = new System.Drawing.Point(323, 10);
            this.SaveImageSigPlus.Name = "SaveImageSigPlus";
            this.SaveImageSigPlus.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("SaveImageSigPlus.OcxState")));
            this.SaveImageSigPlus.Size = new System.Drawing.Size(25, 25);
            this.SaveImageSigPlus.TabIndex = 1;
            this.SaveImageSigPlus.Visible = false;
            //
            // AddDateStampCheckBox
            //
            this.AddDateStampCheckBox.AutoSize = true;
            this.AddDateStampCheckBox.Checked = true;
            this.AddDateStampCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.AddDateStampCheckBox.Location = new System.Drawing.Point(16, 59);
            this.AddDateStampCheckBox.Name = "AddDateStampCheckBox";
            this.AddDateStampCheckBox.Size = new System.Drawing.Size(111, 20);
            this.AddDateStampCheckBox.TabIndex = 9;
            this.AddDateStampCheckBox.Text = "Show date stamp";
            this.AddDateStampCheckBox.UseVisualStyleBackColor = true;
            this.AddDateStampCheckBox.Visible = false;
            //
            // MainToolStrip
            //
            this.MainToolStrip.BackgroundImage = selbeVio.eSign.Properties.Resources.toolbar_background;
            this.MainToolStrip.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.MainToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.MainToolStrip.Font = new System.Drawing.Font("Trebuchet MS", 8F);
            this.MainToolStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.MainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SignerToolStripButton,
            this.ToolStripSeparator1,
            this.SkipToolStripButton,
            this.EraseToolStripButton,
            this.ToolStripSeparator2,
            this.CancelToolStripButton,
            this.TabletToolStripButton});
            this.MainToolStrip.Location = new System.Drawing.Point(0, 0);
            this.MainToolStrip.Name = "MainToolStrip";
            this.MainToolStrip.Size = new System.Drawing.Size(406, 47);
            this.MainToolStrip.Stretch = true;
            this.MainToolStrip.TabIndex = 0;
            this.MainToolStrip.Text = "MainToolbar";
            //
            // SignerToolStripButton
            //
            this.SignerToolStripButton.Image = selbeVio.eSign.Properties.Resources.signature_dude;
            this.SignerToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SignerToolStripButton.Name = "SignerToolStripButton";
            this.SignerToolStripButton.Size = new System.Drawing.Size(52, 44);
            this.SignerToolStripButton.Text = "Signer";
            this.SignerToolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.SignerToolStripButton.ToolTipText = "Continue to next signer";
            //
            // ToolStripSeparator1
            //
            this.ToolStripSeparator1.Name = "ToolStripSeparator1";
            this.ToolStripSeparator1.Size = new System.Drawing.Size(6, 47);
            //
            // SkipToolStripButton
            //
            this.SkipToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("SkipToolStripButton.Image")));
            this.SkipToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SkipToolStripButton.Name = "SkipToolStripButton";
            this.SkipToolStripButton.Size = new System.Drawing.Size(32, 44);
            this.SkipToolStripButton.Text = "Skip";
            this.SkipToolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.SkipToolStripButton.ToolTipText = "Skip signature";
            this.SkipToolStripButton.Click += new System.EventHandler(this.SkipToolStripButton_Click);
            //
            // EraseToolStripButton
            //
            this.EraseToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("EraseToolStripButton.Image")));
            this.EraseToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.EraseToolStripButton.Name = "EraseToolStripButton";
            this.EraseToolStripButton.Size = new System.Drawing.Size(40, 44);
            this.EraseToolStripButton.Text = "Erase";
            this.EraseToolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.EraseToolStripButton.ToolTipText = "Erase signature";
            this.EraseToolStripButton.Click += new System.EventHandler(this.EraseToolStripButton_Click);
            //
            // ToolStripSeparator2
            //
            this.ToolStripSeparator2.Name = "ToolStripSeparator2";
            this.ToolStripSeparator2.Size = new System.Drawing.Size(6, 47);
            //
            // CancelToolStripButton
            //
            this.CancelToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("CancelToolStripButton.Image")));
            this.CancelToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.CancelToolStripButton.Name = "CancelToolStripButton";
            this.CancelToolStripButton.Size = new System.Drawing.Size(45, 44);
            this.CancelToolStripButton.Text = "Cancel";
            this.CancelToolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.CancelToolStripButton.ToolTipText = "Cancel signature and close dialog";
            this.CancelToolStripButton.Click += new System.EventHandler(this.CancelToolStripButton_Click);
            //
            // TabletToolStripButton
            //
            this.TabletToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.TabletToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.TabletToolStripButton.ForeColor = System.Drawing.SystemColors.Highlight;
            this.TabletToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("TabletToolStripButton.Image")));
            this.TabletToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.TabletToolStripButton.Name = "TabletToolStripButton";
            this.TabletToolStripButton.Size = new System.Drawing.Size(42, 44);
            this.TabletToolStripButton.Text = "Tablet";
            this.TabletToolStripButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.TabletToolStripButton.ToolTipText = "Select a different signature tablet";
            this.TabletToolStripButton.Click += new System.EventHandler(this.TabletToolStripButton_Click);
            //
            // SignatureForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(406, 280);
            this.ControlBox = false;
            this.Controls.Add(this.MainToolStripContainer);
            this.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SignatureForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Add Signature";
            this.Load += new System.EventHandler(this.SignatureForm_Load);
            this.Shown += new System.EventHandler(this.SignatureForm_Shown);
            this.SignaturePanel.ResumeLayout(false);
            this.MainToolStripContainer.ContentPanel.ResumeLayout(false);
            this.MainToolStripContainer.ContentPanel.PerformLayout();
            this.MainToolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.MainToolStripContainer.TopToolStripPanel.PerformLayout();
            this.MainToolStripContainer.ResumeLayout(false);
            this.MainToolStripContainer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SaveImageSigPlus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.signaturePictureBox)).EndInit();
            this.MainToolStrip.ResumeLayout(false);
            this.MainToolStrip.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
