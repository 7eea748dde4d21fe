using System.Windows.Forms;
namespace selbeVio.Common.ClientTools
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    partial class LoginForm
    {
        private System.ComponentModel.Container components;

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

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            HeaderPanel = new Panel();
            Label1 = new Label();
            SSOLoginButton = new Button();
            CredentialsPanel = new Panel();
            InvalidCredentialsLabel = new Label();
            UserIdTextBox = new TextBox();
            SaveCredentialsCheckBox = new CheckBox();
            PasswordTextBox = new TextBox();
            UserIDLabel = new Label();
            PasswordLabel = new Label();
            SSOProgressPanel = new Panel();
            SSOErrorLabel = new Label();
            SSOProgressLabel = new Label();
            SSOProgressBar = new ProgressBar();
            LoginTableLayoutPanel = new TableLayoutPanel();
            TableLayoutPanel1 = new TableLayoutPanel();
            Cancel_Button = new Button();
            OK_Button = new Button();
            SSOButtonPanel = new Panel();
            panel2 = new Panel();
            PictureBox1 = new PictureBox();
            HeaderPanel.SuspendLayout();
            CredentialsPanel.SuspendLayout();
            SSOProgressPanel.SuspendLayout();
            LoginTableLayoutPanel.SuspendLayout();
            TableLayoutPanel1.SuspendLayout();
            SSOButtonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)PictureBox1).BeginInit();
            SuspendLayout();
            // 
            // HeaderPanel
            // 
            HeaderPanel.BackColor = System.Drawing.Color.White;
            HeaderPanel.BorderStyle = BorderStyle.FixedSingle;
            HeaderPanel.Controls.Add(PictureBox1);
            HeaderPanel.Controls.Add(Label1);
            HeaderPanel.Dock = DockStyle.Top;
            HeaderPanel.Location = new System.Drawing.Point(0, 0);
            HeaderPanel.Name = "HeaderPanel";
            HeaderPanel.Size = new System.Drawing.Size(350, 47);
            HeaderPanel.TabIndex = 0;
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label1.Location = new System.Drawing.Point(11, 17);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(131, 13);
            Label1.TabIndex = 0;
            Label1.Text = "Please login to selbevio";
            // 
            // SSOLoginButton
            // 
            SSOLoginButton.Anchor = AnchorStyles.Top;
            SSOLoginButton.BackColor = System.Drawing.SystemColors.Control;
            SSOLoginButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            SSOLoginButton.ForeColor = System.Drawing.SystemColors.ControlText;
            SSOLoginButton.Location = new System.Drawing.Point(31, 3);
            SSOLoginButton.Name = "SSOLoginButton";
            SSOLoginButton.Size = new System.Drawing.Size(261, 44);
            SSOLoginButton.TabIndex = 0;
            SSOLoginButton.Text = "Logon with";
            SSOLoginButton.UseVisualStyleBackColor = false;
            SSOLoginButton.Click += SSOLoginButton_Click;
            // 
            // CredentialsPanel
            // 
            CredentialsPanel.Controls.Add(InvalidCredentialsLabel);
            CredentialsPanel.Controls.Add(UserIdTextBox);
            CredentialsPanel.Controls.Add(SaveCredentialsCheckBox);
            CredentialsPanel.Controls.Add(PasswordTextBox);
            CredentialsPanel.Controls.Add(UserIDLabel);
            CredentialsPanel.Controls.Add(PasswordLabel);
            CredentialsPanel.Location = new System.Drawing.Point(3, 84);
            CredentialsPanel.Name = "CredentialsPanel";
            CredentialsPanel.Size = new System.Drawing.Size(324, 147);
            CredentialsPanel.TabIndex = 2;
            // 
            // InvalidCredentialsLabel
            // 
            InvalidCredentialsLabel.AutoEllipsis = true;
            InvalidCredentialsLabel.ForeColor = System.Drawing.Color.Red;
            InvalidCredentialsLabel.Location = new System.Drawing.Point(109, 63);
            InvalidCredentialsLabel.Name = "InvalidCredentialsLabel";
            InvalidCredentialsLabel.Size = new System.Drawing.Size(180, 28);
            InvalidCredentialsLabel.TabIndex = 4;
            InvalidCredentialsLabel.Text = "User ID or Password is incorrect, account is locked or inactive.";
            // 
            // UserIdTextBox
            // 
            UserIdTextBox.Location = new System.Drawing.Point(109, 8);
            UserIdTextBox.Name = "UserIdTextBox";
            UserIdTextBox.Size = new System.Drawing.Size(183, 20);
            UserIdTextBox.TabIndex = 1;
            // 
            // SaveCredentialsCheckBox
            // 
            SaveCredentialsCheckBox.AutoSize = true;
            SaveCredentialsCheckBox.Location = new System.Drawing.Point(107, 119);
            SaveCredentialsCheckBox.Name = "SaveCredentialsCheckBox";
            SaveCredentialsCheckBox.Size = new System.Drawing.Size(139, 17);
            SaveCredentialsCheckBox.TabIndex = 6;
            SaveCredentialsCheckBox.Text = "Remember me next time";
            SaveCredentialsCheckBox.UseVisualStyleBackColor = true;
            // 
            // PasswordTextBox
            // 
            PasswordTextBox.Location = new System.Drawing.Point(109, 40);
            PasswordTextBox.Name = "PasswordTextBox";
            PasswordTextBox.Size = new System.Drawing.Size(183, 20);
            PasswordTextBox.TabIndex = 3;
            PasswordTextBox.UseSystemPasswordChar = true;
            // 
            // UserIDLabel
            // 
            UserIDLabel.AutoSize = true;
            UserIDLabel.Location = new System.Drawing.Point(28, 11);
            UserIDLabel.Name = "UserIDLabel";
            UserIDLabel.Size = new System.Drawing.Size(46, 13);
            UserIDLabel.TabIndex = 0;
            UserIDLabel.Text = "User ID:";
            // 
            // PasswordLabel
            // 
            PasswordLabel.AutoSize = true;
            PasswordLabel.Location = new System.Drawing.Point(28, 43);
            PasswordLabel.Name = "PasswordLabel";
            PasswordLabel.Size = new System.Drawing.Size(56, 13);
            PasswordLabel.TabIndex = 2;
            PasswordLabel.Text = "Password:";
            // 
            // SSOProgressPanel
            // 
            SSOProgressPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            SSOProgressPanel.Controls.Add(SSOErrorLabel);
            SSOProgressPanel.Controls.Add(SSOProgressLabel);
            SSOProgressPanel.Controls.Add(SSOProgressBar);
            SSOProgressPanel.Location = new System.Drawing.Point(3, 237);
            SSOProgressPanel.Name = "SSOProgressPanel";
            SSOProgressPanel.Size = new System.Drawing.Size(324, 175);
            SSOProgressPanel.TabIndex = 3;
            // 
            // SSOErrorLabel
            // 
            SSOErrorLabel.AutoSize = true;
            SSOErrorLabel.ForeColor = System.Drawing.Color.Red;
            SSOErrorLabel.Location = new System.Drawing.Point(21, 107);
            SSOErrorLabel.MaximumSize = new System.Drawing.Size(290, 0);
            SSOErrorLabel.Name = "SSOErrorLabel";
            SSOErrorLabel.Size = new System.Drawing.Size(52, 13);
            SSOErrorLabel.TabIndex = 2;
            SSOErrorLabel.Text = "ERROR: ";
            SSOErrorLabel.Visible = false;
            // 
            // SSOProgressLabel
            // 
            SSOProgressLabel.AutoSize = true;
            SSOProgressLabel.Location = new System.Drawing.Point(18, 56);
            SSOProgressLabel.MaximumSize = new System.Drawing.Size(290, 0);
            SSOProgressLabel.Name = "SSOProgressLabel";
            SSOProgressLabel.Size = new System.Drawing.Size(67, 13);
            SSOProgressLabel.TabIndex = 1;
            SSOProgressLabel.Text = "Waiting for...";
            // 
            // SSOProgressBar
            // 
            SSOProgressBar.Location = new System.Drawing.Point(18, 77);
            SSOProgressBar.Name = "SSOProgressBar";
            SSOProgressBar.Size = new System.Drawing.Size(288, 23);
            SSOProgressBar.Style = ProgressBarStyle.Marquee;
            SSOProgressBar.TabIndex = 0;
            // 
            // LoginTableLayoutPanel
            // 
            LoginTableLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            LoginTableLayoutPanel.AutoSize = true;
            LoginTableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            LoginTableLayoutPanel.BackColor = System.Drawing.SystemColors.Control;
            LoginTableLayoutPanel.ColumnCount = 1;
            LoginTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            LoginTableLayoutPanel.Controls.Add(SSOProgressPanel, 0, 4);
            LoginTableLayoutPanel.Controls.Add(CredentialsPanel, 0, 3);
            LoginTableLayoutPanel.Controls.Add(TableLayoutPanel1, 0, 5);
            LoginTableLayoutPanel.Controls.Add(SSOButtonPanel, 0, 1);
            LoginTableLayoutPanel.Location = new System.Drawing.Point(10, 57);
            LoginTableLayoutPanel.Name = "LoginTableLayoutPanel";
            LoginTableLayoutPanel.RowCount = 6;
            LoginTableLayoutPanel.RowStyles.Add(new RowStyle());
            LoginTableLayoutPanel.RowStyles.Add(new RowStyle());
            LoginTableLayoutPanel.RowStyles.Add(new RowStyle());
            LoginTableLayoutPanel.RowStyles.Add(new RowStyle());
            LoginTableLayoutPanel.RowStyles.Add(new RowStyle());
            LoginTableLayoutPanel.RowStyles.Add(new RowStyle());
            LoginTableLayoutPanel.Size = new System.Drawing.Size(330, 450);
            LoginTableLayoutPanel.TabIndex = 1;
            // 
            // TableLayoutPanel1
            // 
            TableLayoutPanel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            TableLayoutPanel1.ColumnCount = 2;
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            TableLayoutPanel1.Controls.Add(Cancel_Button, 1, 0);
            TableLayoutPanel1.Controls.Add(OK_Button, 0, 0);
            TableLayoutPanel1.Location = new System.Drawing.Point(181, 418);
            TableLayoutPanel1.Name = "TableLayoutPanel1";
            TableLayoutPanel1.RowCount = 1;
            TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            TableLayoutPanel1.Size = new System.Drawing.Size(146, 29);
            TableLayoutPanel1.TabIndex = 4;
            // 
            // Cancel_Button
            // 
            Cancel_Button.Anchor = AnchorStyles.None;
            Cancel_Button.DialogResult = DialogResult.Cancel;
            Cancel_Button.Location = new System.Drawing.Point(76, 3);
            Cancel_Button.Name = "Cancel_Button";
            Cancel_Button.Size = new System.Drawing.Size(67, 23);
            Cancel_Button.TabIndex = 1;
            Cancel_Button.Text = "Cancel";
            Cancel_Button.Click += Cancel_Button_Click;
            // 
            // OK_Button
            // 
            OK_Button.Anchor = AnchorStyles.None;
            OK_Button.Location = new System.Drawing.Point(3, 3);
            OK_Button.Name = "OK_Button";
            OK_Button.Size = new System.Drawing.Size(67, 23);
            OK_Button.TabIndex = 0;
            OK_Button.Text = "OK";
            OK_Button.Click += OK_Button_Click;
            // 
            // SSOButtonPanel
            // 
            SSOButtonPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            SSOButtonPanel.Controls.Add(panel2);
            SSOButtonPanel.Controls.Add(SSOLoginButton);
            SSOButtonPanel.Location = new System.Drawing.Point(3, 3);
            SSOButtonPanel.Name = "SSOButtonPanel";
            SSOButtonPanel.Size = new System.Drawing.Size(324, 75);
            SSOButtonPanel.TabIndex = 0;
            // 
            // panel2
            // 
            panel2.BackColor = System.Drawing.SystemColors.ControlDark;
            panel2.ForeColor = System.Drawing.SystemColors.ControlText;
            panel2.Location = new System.Drawing.Point(7, 66);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(309, 1);
            panel2.TabIndex = 11;
            // 
            // PictureBox1
            // 
            PictureBox1.Image = Properties.Resources.selbevio_logo;
            PictureBox1.Location = new System.Drawing.Point(213, 6);
            PictureBox1.Name = "PictureBox1";
            PictureBox1.Size = new System.Drawing.Size(132, 34);
            PictureBox1.TabIndex = 1;
            PictureBox1.TabStop = false;
            // 
            // LoginForm
            // 
            AcceptButton = OK_Button;
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            CancelButton = Cancel_Button;
            ClientSize = new System.Drawing.Size(350, 551);
            Controls.Add(LoginTableLayoutPanel);
            Controls.Add(HeaderPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Login to selbevio";
            TopMost = true;
            Load += LoginForm_Load;
            Shown += LoginForm_Shown;
            FormClosing += LoginForm_FormClosing;
            HeaderPanel.ResumeLayout(false);
            HeaderPanel.PerformLayout();
            CredentialsPanel.ResumeLayout(false);
            CredentialsPanel.PerformLayout();
            SSOProgressPanel.ResumeLayout(false);
            SSOProgressPanel.PerformLayout();
            LoginTableLayoutPanel.ResumeLayout(false);
            TableLayoutPanel1.ResumeLayout(false);
            SSOButtonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)PictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        internal Panel HeaderPanel;
        internal Label Label1;
        internal PictureBox PictureBox1;
        private Button SSOLoginButton;
        private Panel CredentialsPanel;
        private Label InvalidCredentialsLabel;
        internal TextBox UserIdTextBox;
        internal CheckBox SaveCredentialsCheckBox;
        internal TextBox PasswordTextBox;
        internal Label UserIDLabel;
        internal Label PasswordLabel;
        private Panel SSOProgressPanel;
        private Label SSOProgressLabel;
        private ProgressBar SSOProgressBar;
        private TableLayoutPanel LoginTableLayoutPanel;
        private Panel SSOButtonPanel;
        private Panel panel2;
        internal TableLayoutPanel TableLayoutPanel1;
        internal Button Cancel_Button;
        internal Button OK_Button;
        private Label SSOErrorLabel;
    }
}
