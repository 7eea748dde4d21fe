namespace selbeVio.eSign
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using eSign.Properties;
    
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class SelectFormSetForm : System.Windows.Forms.Form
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
                    _formSetGroups = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        
        internal System.Windows.Forms.ComboBox FormGroupComboBox;
        internal System.Windows.Forms.ComboBox FormSetComboBox;
        internal System.Windows.Forms.Label UserSelectFormSetLabel;
        internal System.Windows.Forms.Label FormGroupLabel;
        internal System.Windows.Forms.Label FormSetLabel;
        internal System.Windows.Forms.PictureBox SelectFormSetPictureBox;
        internal System.Windows.Forms.Label UserSelectLineLabel;
        internal System.Windows.Forms.Button CancelSelectionButton;
        internal System.Windows.Forms.Button SelectFormButton;
        internal System.Windows.Forms.Panel AutoSelectPanel;
        internal System.Windows.Forms.PictureBox AutoPictureBox;
        internal System.Windows.Forms.Label AutoSelectLineLabel;
        internal System.Windows.Forms.Label AutoSelectLabel;
        internal System.Windows.Forms.ProgressBar AutoSelectProgressBar;
        internal System.Windows.Forms.DataGridView SignerDataGridView;
        internal System.Windows.Forms.Label SignerLabel;
        internal System.Windows.Forms.GroupBox FormsetGroupBox;
        internal System.Windows.Forms.GroupBox SignersGroupBox;
        internal System.Windows.Forms.PictureBox SignersPictureBox;
        DataGridViewTextBoxColumn SignerTypeColumn;
        DataGridViewTextBoxColumn SignersColumn;
        DataGridViewTextBoxColumn RemoteSignerCountColumn;
        internal ToolTip SignerCountToolTip;
        internal Panel SignerPanel;
        internal Panel ButtonsPanel;

        private System.ComponentModel.IContainer components;

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.FormGroupComboBox = new System.Windows.Forms.ComboBox();
            this.FormSetComboBox = new System.Windows.Forms.ComboBox();
            this.UserSelectFormSetLabel = new System.Windows.Forms.Label();
            this.FormGroupLabel = new System.Windows.Forms.Label();
            this.FormSetLabel = new System.Windows.Forms.Label();
            this.UserSelectLineLabel = new System.Windows.Forms.Label();
            this.CancelSelectionButton = new System.Windows.Forms.Button();
            this.SelectFormButton = new System.Windows.Forms.Button();
            this.SelectFormSetPictureBox = new System.Windows.Forms.PictureBox();
            this.AutoSelectPanel = new System.Windows.Forms.Panel();
            this.AutoPictureBox = new System.Windows.Forms.PictureBox();
            this.AutoSelectLineLabel = new System.Windows.Forms.Label();
            this.AutoSelectLabel = new System.Windows.Forms.Label();
            this.AutoSelectProgressBar = new System.Windows.Forms.ProgressBar();
            this.SignerLabel = new System.Windows.Forms.Label();
            this.SignerDataGridView = new System.Windows.Forms.DataGridView();
            this.SignerTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SignersColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RemoteSignerCountColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FormsetGroupBox = new System.Windows.Forms.GroupBox();
            this.SignersGroupBox = new System.Windows.Forms.GroupBox();
            this.SignerPanel = new System.Windows.Forms.Panel();
            this.SignersPictureBox = new System.Windows.Forms.PictureBox();
            this.SignerCountToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.ButtonsPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.SelectFormSetPictureBox)).BeginInit();
            this.AutoSelectPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AutoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SignerDataGridView)).BeginInit();
            this.FormsetGroupBox.SuspendLayout();
            this.SignersGroupBox.SuspendLayout();
            this.SignerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SignersPictureBox)).BeginInit();
            this.ButtonsPanel.SuspendLayout();
            this.SuspendLayout();
            //
            //FormGroupComboBox
            //
            this.FormGroupComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FormGroupComboBox.FormattingEnabled = true;
            this.FormGroupComboBox.Location = new System.Drawing.Point(108, 168);
            this.FormGroupComboBox.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.FormGroupComboBox.Name = "FormGroupComboBox";
            this.FormGroupComboBox.Size = new System.Drawing.Size(556, 35);
            this.FormGroupComboBox.Sorted = true;
            this.FormGroupComboBox.TabIndex = 0;
            this.FormGroupComboBox.SelectedIndexChanged += this.FormGroupComboBox_SelectedIndexChanged;
            //
            //FormSetComboBox
            //
            this.FormSetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FormSetComboBox.FormattingEnabled = true;
            this.FormSetComboBox.Location = new System.Drawing.Point(108, 294);
            this.FormSetComboBox.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.FormSetComboBox.Name = "FormSetComboBox";
            this.FormSetComboBox.Size = new System.Drawing.Size(556, 35);
            this.FormSetComboBox.Sorted = true;
            this.FormSetComboBox.TabIndex = 1;
            this.FormSetComboBox.SelectedValueChanged += this.FormSetComboBox_SelectedValueChanged;
            //
            //UserSelectFormSetLabel
            //
            this.UserSelectFormSetLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.0f);
            this.UserSelectFormSetLabel.Location = new System.Drawing.Point(102, 32);
            this.UserSelectFormSetLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.UserSelectFormSetLabel.Name = "UserSelectFormSetLabel";
            this.UserSelectFormSetLabel.Size = new System.Drawing.Size(708, 72);
            this.UserSelectFormSetLabel.TabIndex = 2;
            this.UserSelectFormSetLabel.Text = "The formset could not automatically be determined.  Select the set of forms to use when recognizing the pages in the document package.";
            //
            //FormGroupLabel
            //
            this.FormGroupLabel.AutoSize = true;
            this.FormGroupLabel.Location = new System.Drawing.Point(102, 128);
            this.FormGroupLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.FormGroupLabel.Name = "FormGroupLabel";
            this.FormGroupLabel.Size = new System.Drawing.Size(138, 27);
            this.FormGroupLabel.TabIndex = 3;
            this.FormGroupLabel.Text = "Form Group:";
            //
            //FormSetLabel
            //
            this.FormSetLabel.AutoSize = true;
            this.FormSetLabel.Location = new System.Drawing.Point(102, 254);
            this.FormSetLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.FormSetLabel.Name = "FormSetLabel";
            this.FormSetLabel.Size = new System.Drawing.Size(110, 27);
            this.FormSetLabel.TabIndex = 4;
            this.FormSetLabel.Text = "Form Set:";
            //
            //UserSelectLineLabel
            //
            this.UserSelectLineLabel.BackColor = System.Drawing.SystemColors.ControlText;
            this.UserSelectLineLabel.Location = new System.Drawing.Point(102, 110);
            this.UserSelectLineLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.UserSelectLineLabel.Name = "UserSelectLineLabel";
            this.UserSelectLineLabel.Size = new System.Drawing.Size(672, 2);
            this.UserSelectLineLabel.TabIndex = 6;
            this.UserSelectLineLabel.Text = "LineLabel";
            //
            //CancelSelectionButton
            //
            this.CancelSelectionButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelSelectionButton.Location = new System.Drawing.Point(166, 6);
            this.CancelSelectionButton.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.CancelSelectionButton.Name = "CancelSelectionButton";
            this.CancelSelectionButton.Size = new System.Drawing.Size(150, 46);
            this.CancelSelectionButton.TabIndex = 7;
            this.CancelSelectionButton.Text = "&Cancel";
            this.CancelSelectionButton.UseVisualStyleBackColor = true;
            //
            //SelectFormButton
            //
            this.SelectFormButton.Enabled = false;
            this.SelectFormButton.Location = new System.Drawing.Point(4, 6);
            this.SelectFormButton.Margin = new System.Windows.Forms.Padding(494, 6, 6, 6);
            this.SelectFormButton.Name = "SelectFormButton";
            this.SelectFormButton.Size = new System.Drawing.Size(150, 46);
            this.SelectFormButton.TabIndex = 8;
            this.SelectFormButton.Text = "&OK";
            this.SelectFormButton.UseVisualStyleBackColor = true;
            this.SelectFormButton.Click += this.SelectFormButton_Click;
            //
            //SelectFormSetPictureBox
            //
            this.SelectFormSetPictureBox.BackColor = Color.Transparent;
            this.SelectFormSetPictureBox.Image = Resources.forms;
            this.SelectFormSetPictureBox.Location = new System.Drawing.Point(18, 40);
            this.SelectFormSetPictureBox.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.SelectFormSetPictureBox.Name = "SelectFormSetPictureBox";
            this.SelectFormSetPictureBox.Size = new System.Drawing.Size(64, 64);
            this.SelectFormSetPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.SelectFormSetPictureBox.TabIndex = 5;
            this.SelectFormSetPictureBox.TabStop = false;
            //
            //AutoSelectPanel
            //
            this.AutoSelectPanel.AutoSize = true;
            this.AutoSelectPanel.Controls.Add(this.AutoPictureBox);
            this.AutoSelectPanel.Controls.Add(this.AutoSelectLineLabel);
            this.AutoSelectPanel.Controls.Add(this.AutoSelectLabel);
            this.AutoSelectPanel.Controls.Add(this.AutoSelectProgressBar);
            this.AutoSelectPanel.Location = new System.Drawing.Point(4, 4);
            this.AutoSelectPanel.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.AutoSelectPanel.Name = "AutoSelectPanel";
            this.AutoSelectPanel.Size = new System.Drawing.Size(806, 210);
            this.AutoSelectPanel.TabIndex = 10;
            //
            //AutoPictureBox
            //
            this.AutoPictureBox.Image = Resources.document_view;
            this.AutoPictureBox.Location = new System.Drawing.Point(18, 20);
            this.AutoPictureBox.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.AutoPictureBox.Name = "AutoPictureBox";
            this.AutoPictureBox.Size = new System.Drawing.Size(64, 64);
            this.AutoPictureBox.TabIndex = 3;
            this.AutoPictureBox.TabStop = false;
            //
            //AutoSelectLineLabel
            //
            this.AutoSelectLineLabel.BackColor = System.Drawing.SystemColors.ControlText;
            this.AutoSelectLineLabel.Location = new System.Drawing.Point(114, 86);
            this.AutoSelectLineLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.AutoSelectLineLabel.Name = "AutoSelectLineLabel";
            this.AutoSelectLineLabel.Size = new System.Drawing.Size(668, 2);
            this.AutoSelectLineLabel.TabIndex = 2;
            this.AutoSelectLineLabel.Text = "LineLabel";
            //
            //AutoSelectLabel
            //
            this.AutoSelectLabel.Location = new System.Drawing.Point(114, 14);
            this.AutoSelectLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.AutoSelectLabel.Name = "AutoSelectLabel";
            this.AutoSelectLabel.Size = new System.Drawing.Size(668, 92);
            this.AutoSelectLabel.TabIndex = 1;
            this.AutoSelectLabel.Text = "Determining the set of forms to use when recognizing the pages in the document package.";
            //
            //AutoSelectProgressBar
            //
            this.AutoSelectProgressBar.Location = new System.Drawing.Point(120, 128);
            this.AutoSelectProgressBar.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.AutoSelectProgressBar.Name = "AutoSelectProgressBar";
            this.AutoSelectProgressBar.Size = new System.Drawing.Size(662, 46);
            this.AutoSelectProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.AutoSelectProgressBar.TabIndex = 0;
            //
            //SignerLabel
            //
            this.SignerLabel.AutoSize = true;
            this.SignerLabel.Location = new System.Drawing.Point(102, 32);
            this.SignerLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.SignerLabel.Name = "SignerLabel";
            this.SignerLabel.Size = new System.Drawing.Size(435, 27);
            this.SignerLabel.TabIndex = 1;
            this.SignerLabel.Text = "Set the Signer Count for each Signer Type.";
            //
            //SignerDataGridView
            //
            this.SignerDataGridView.AllowUserToAddRows = false;
            this.SignerDataGridView.AllowUserToDeleteRows = false;
            this.SignerDataGridView.ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle();
            {
                var withBlock = this.SignerDataGridView.ColumnHeadersDefaultCellStyle;
                withBlock.Alignment = DataGridViewContentAlignment.MiddleLeft;
                withBlock.BackColor = SystemColors.Control;
                withBlock.Font = new Font("Trebuchet MS", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
                withBlock.ForeColor = SystemColors.WindowText;
                withBlock.SelectionBackColor = SystemColors.Highlight;
                withBlock.SelectionForeColor = SystemColors.HighlightText;
                withBlock.WrapMode = DataGridViewTriState.False;
            }
            this.SignerDataGridView.ColumnHeadersHeight = 46;
            this.SignerDataGridView.Columns.AddRange(new DataGridViewColumn[] { this.SignerTypeColumn, this.SignersColumn, this.RemoteSignerCountColumn });
            this.SignerDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SignerDataGridView.EditMode = DataGridViewEditMode.EditOnEnter;
            this.SignerDataGridView.Location = new System.Drawing.Point(0, 0);
            this.SignerDataGridView.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.SignerDataGridView.MultiSelect = false;
            this.SignerDataGridView.Name = "SignerDataGridView";
            this.SignerDataGridView.RowHeadersVisible = false;
            this.SignerDataGridView.RowHeadersWidth = 82;
            this.SignerDataGridView.Size = new System.Drawing.Size(692, 304);
            this.SignerDataGridView.TabIndex = 0;
            this.SignerDataGridView.DataSourceChanged += this.SignerDataGridView_DataSourceChanged;
            this.SignerDataGridView.CellValidating += this.SignerDataGridView_CellValidating;
            //
            //SignerTypeColumn
            //
            this.SignerTypeColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.SignerTypeColumn.DataPropertyName = "SignerType";
            this.SignerTypeColumn.HeaderText = "Signer Type";
            this.SignerTypeColumn.MinimumWidth = 10;
            this.SignerTypeColumn.Name = "SignerTypeColumn";
            this.SignerTypeColumn.ReadOnly = true;
            this.SignerTypeColumn.ToolTipText = "List of signer types defined in the formset";
            this.SignerTypeColumn.Width = 170;
            //
            //SignersColumn
            //
            this.SignersColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.SignersColumn.DataPropertyName = "SignerCount";
            this.SignersColumn.HeaderText = "In Person Signers";
            this.SignersColumn.MinimumWidth = 10;
            this.SignersColumn.Name = "SignersColumn";
            this.SignersColumn.ToolTipText = "Enter the number of signers for each type";
            this.SignersColumn.Width = 224;
            //
            //RemoteSignerCountColumn
            //
            this.RemoteSignerCountColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.RemoteSignerCountColumn.DataPropertyName = "RemoteSignerCount";
            this.RemoteSignerCountColumn.HeaderText = "Remote Signers";
            this.RemoteSignerCountColumn.MinimumWidth = 10;
            this.RemoteSignerCountColumn.Name = "RemoteSignerCountColumn";
            this.RemoteSignerCountColumn.ToolTipText = "Enter the number or remote signers";
            this.RemoteSignerCountColumn.Width = 209;
            //
            //FormsetGroupBox
            //
            this.FormsetGroupBox.Controls.Add(this.UserSelectFormSetLabel);
            this.FormsetGroupBox.Controls.Add(this.FormGroupComboBox);
            this.FormsetGroupBox.Controls.Add(this.SelectFormSetPictureBox);
            this.FormsetGroupBox.Controls.Add(this.FormSetLabel);
            this.FormsetGroupBox.Controls.Add(this.FormSetComboBox);
            this.FormsetGroupBox.Controls.Add(this.FormGroupLabel);
            this.FormsetGroupBox.Controls.Add(this.UserSelectLineLabel);
            this.FormsetGroupBox.Location = new System.Drawing.Point(4, 4);
            this.FormsetGroupBox.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.FormsetGroupBox.Name = "FormsetGroupBox";
            this.FormsetGroupBox.Padding = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.FormsetGroupBox.Size = new System.Drawing.Size(814, 364);
            this.FormsetGroupBox.TabIndex = 0;
            this.FormsetGroupBox.TabStop = false;
            this.FormsetGroupBox.Text = "Formsets";
            this.FormsetGroupBox.Visible = false;
            //
            //SignersGroupBox
            //
            this.SignersGroupBox.Controls.Add(this.SignerPanel);
            this.SignersGroupBox.Controls.Add(this.SignersPictureBox);
            this.SignersGroupBox.Controls.Add(this.SignerLabel);
            this.SignersGroupBox.Location = new System.Drawing.Point(4, 380);
            this.SignersGroupBox.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.SignersGroupBox.Name = "SignersGroupBox";
            this.SignersGroupBox.Padding = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.SignersGroupBox.Size = new System.Drawing.Size(826, 412);
            this.SignersGroupBox.TabIndex = 1;
            this.SignersGroupBox.TabStop = false;
            this.SignersGroupBox.Text = "Signers";
            //
            //SignerPanel
            //
            this.SignerPanel.Controls.Add(this.SignerDataGridView);
            this.SignerPanel.Location = new System.Drawing.Point(108, 96);
            this.SignerPanel.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.SignerPanel.Name = "SignerPanel";
            this.SignerPanel.Size = new System.Drawing.Size(692, 304);
            this.SignerPanel.TabIndex = 4;
            //
            //SignersPictureBox
            //
            this.SignersPictureBox.BackColor = Color.Transparent;
            this.SignersPictureBox.Image = Resources.sign_32x32;
            this.SignersPictureBox.Location = new System.Drawing.Point(18, 40);
            this.SignersPictureBox.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.SignersPictureBox.Name = "SignersPictureBox";
            this.SignersPictureBox.Size = new System.Drawing.Size(64, 64);
            this.SignersPictureBox.TabIndex = 3;
            this.SignersPictureBox.TabStop = false;
            //
            //ButtonsPanel
            //
            this.ButtonsPanel.Controls.Add(this.CancelSelectionButton);
            this.ButtonsPanel.Controls.Add(this.SelectFormButton);
            this.ButtonsPanel.Location = new System.Drawing.Point(514, 804);
            this.ButtonsPanel.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.ButtonsPanel.Name = "ButtonsPanel";
            this.ButtonsPanel.Size = new System.Drawing.Size(322, 62);
            this.ButtonsPanel.TabIndex = 11;
            //
            //SelectFormSetForm
            //
            this.AcceptButton = this.SelectFormButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(192f, 192f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(842, 880);
            this.ControlBox = false;
            this.Controls.Add(this.ButtonsPanel);
            this.Controls.Add(this.FormsetGroupBox);
            this.Controls.Add(this.SignersGroupBox);
            this.Controls.Add(this.AutoSelectPanel);
            this.Font = new System.Drawing.Font("Trebuchet MS", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(6, 8, 6, 8);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectFormSetForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Form Set";
            ((System.ComponentModel.ISupportInitialize)(this.SelectFormSetPictureBox)).EndInit();
            this.AutoSelectPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.AutoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SignerDataGridView)).EndInit();
            this.FormsetGroupBox.ResumeLayout(false);
            this.FormsetGroupBox.PerformLayout();
            this.SignersGroupBox.ResumeLayout(false);
            this.SignersGroupBox.PerformLayout();
            this.SignerPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SignersPictureBox)).EndInit();
            this.ButtonsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
    
}
