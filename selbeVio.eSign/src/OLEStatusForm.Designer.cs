namespace selbeVio.eSign
{
    partial class OLEStatusForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OLEStatusForm));
            this.statusMessageLabel = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.openPackageButton = new System.Windows.Forms.Button();
            this.workingProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // statusMessageLabel
            // 
            this.statusMessageLabel.Location = new System.Drawing.Point(44, 41);
            this.statusMessageLabel.Name = "statusMessageLabel";
            this.statusMessageLabel.Size = new System.Drawing.Size(638, 58);
            this.statusMessageLabel.TabIndex = 1;
            this.statusMessageLabel.Text = "Transferring";
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(547, 171);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(124, 55);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "&Close";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // openPackageButton
            // 
            this.openPackageButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.openPackageButton.Location = new System.Drawing.Point(417, 171);
            this.openPackageButton.Name = "openPackageButton";
            this.openPackageButton.Size = new System.Drawing.Size(124, 55);
            this.openPackageButton.TabIndex = 3;
            this.openPackageButton.Text = "&Open";
            this.openPackageButton.UseVisualStyleBackColor = true;
            this.openPackageButton.Click += new System.EventHandler(this.openPackageButton_Click);
            // 
            // workingProgressBar
            // 
            this.workingProgressBar.Location = new System.Drawing.Point(49, 113);
            this.workingProgressBar.Name = "workingProgressBar";
            this.workingProgressBar.Size = new System.Drawing.Size(622, 26);
            this.workingProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.workingProgressBar.TabIndex = 4;
            // 
            // OLEStatusForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(713, 271);
            this.Controls.Add(this.workingProgressBar);
            this.Controls.Add(this.openPackageButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.statusMessageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OLEStatusForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Prepare For Remote Signing";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OLEStatusForm_FormClosing);
            this.Load += new System.EventHandler(this.OLEStatusForm_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label statusMessageLabel;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button openPackageButton;
        private System.Windows.Forms.ProgressBar workingProgressBar;
    }
}
