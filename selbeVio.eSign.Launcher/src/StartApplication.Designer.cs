using Microsoft.VisualBasic.CompilerServices;
namespace selbeVio.eSign.Launcher
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class StartApplication : System.Windows.Forms.Form
    {
        //Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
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

        //Required by the Windows Form Designer
        private System.ComponentModel.Container components;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartApplication));
            this.TitleLabel = new System.Windows.Forms.Label();
            this.Load += new System.EventHandler(StartApplication_Load);
            this.CancelApplicationButton = new System.Windows.Forms.Button();
            this.SelectApplicationButton = new System.Windows.Forms.Button();
            this.SelectApplicationButton.Click += new System.EventHandler(SelectApplicationButton_Click);
            this.ApplicationsComboBox = new System.Windows.Forms.ComboBox();
            this.ApplicationPictureBox = new System.Windows.Forms.PictureBox();
            this.ApplicationsLabel = new System.Windows.Forms.Label();
            this.ApplicationsLineLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)this.ApplicationPictureBox).BeginInit();
            this.SuspendLayout();
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Location = new System.Drawing.Point(70, 35);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(244, 13);
            this.TitleLabel.TabIndex = 0;
            this.TitleLabel.Text = "Select the application to open the print documents";
            ////
            //// CancelApplicationButton
            ////
            this.CancelApplicationButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelApplicationButton.Location = new System.Drawing.Point(279, 118);
            this.CancelApplicationButton.Name = "CancelApplicationButton";
            this.CancelApplicationButton.Size = new System.Drawing.Size(75, 23);
            this.CancelApplicationButton.TabIndex = 1;
            this.CancelApplicationButton.Text = "Cancel";
            this.CancelApplicationButton.UseVisualStyleBackColor = true;
            // 
            // SelectApplicationButton
            // 
            this.SelectApplicationButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.SelectApplicationButton.Location = new System.Drawing.Point(198, 118);
            this.SelectApplicationButton.Name = "SelectApplicationButton";
            this.SelectApplicationButton.Size = new System.Drawing.Size(75, 23);
            this.SelectApplicationButton.TabIndex = 2;
            this.SelectApplicationButton.Text = "OK";
            this.SelectApplicationButton.UseVisualStyleBackColor = true;
            // 
            // ApplicationsComboBox
            // 
            this.ApplicationsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ApplicationsComboBox.FormattingEnabled = true;
            this.ApplicationsComboBox.Location = new System.Drawing.Point(73, 65);
            this.ApplicationsComboBox.Name = "ApplicationsComboBox";
            this.ApplicationsComboBox.Size = new System.Drawing.Size(241, 21);
            this.ApplicationsComboBox.TabIndex = 3;
            // 
            // ApplicationPictureBox
            // 
            this.ApplicationPictureBox.Image = Properties.Resources.application_run;
            this.ApplicationPictureBox.Location = new System.Drawing.Point(24, 35);
            this.ApplicationPictureBox.Name = "ApplicationPictureBox";
            this.ApplicationPictureBox.Size = new System.Drawing.Size(24, 24);
            this.ApplicationPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ApplicationPictureBox.TabIndex = 4;
            this.ApplicationPictureBox.TabStop = false;
            // 
            // ApplicationsLabel
            // 
            this.ApplicationsLabel.AutoSize = true;
            this.ApplicationsLabel.Location = new System.Drawing.Point(12, 9);
            this.ApplicationsLabel.Name = "ApplicationsLabel";
            this.ApplicationsLabel.Size = new System.Drawing.Size(64, 13);
            this.ApplicationsLabel.TabIndex = 5;
            this.ApplicationsLabel.Text = "Applications";
            // 
            // ApplicationsLineLabel
            // 
            this.ApplicationsLineLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ApplicationsLineLabel.Location = new System.Drawing.Point(82, 14);
            this.ApplicationsLineLabel.Name = "ApplicationsLineLabel";
            this.ApplicationsLineLabel.Size = new System.Drawing.Size(272, 1);
            this.ApplicationsLineLabel.TabIndex = 6;
            this.ApplicationsLineLabel.Text = "Label2";
            ////
            //// StartApplication
            ////
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(366, 157);
            this.ControlBox = false;
            this.Controls.Add(this.ApplicationsLineLabel);
            this.Controls.Add(this.ApplicationsLabel);
            this.Controls.Add(this.ApplicationPictureBox);
            this.Controls.Add(this.ApplicationsComboBox);
            this.Controls.Add(this.SelectApplicationButton);
            this.Controls.Add(this.CancelApplicationButton);
            this.Controls.Add(this.TitleLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "StartApplication";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Launch Application";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)this.ApplicationPictureBox).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal System.Windows.Forms.Label TitleLabel;
        internal System.Windows.Forms.Button CancelApplicationButton;
        internal System.Windows.Forms.Button SelectApplicationButton;
        internal System.Windows.Forms.ComboBox ApplicationsComboBox;
        internal System.Windows.Forms.PictureBox ApplicationPictureBox;
        internal System.Windows.Forms.Label ApplicationsLabel;
        internal System.Windows.Forms.Label ApplicationsLineLabel;
    }
}
