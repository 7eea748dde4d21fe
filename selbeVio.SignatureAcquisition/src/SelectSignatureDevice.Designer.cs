namespace selbeVio.SignatureAcquisition
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class SelectSignatureDevice : System.Windows.Forms.Form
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectSignatureDevice));
            this.TabletDataGridView = new System.Windows.Forms.DataGridView();
            this.TabletIDColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ImageColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.ModelFamilyColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DescriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IsLcdColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.IniColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CloseButton = new System.Windows.Forms.Button();
            this.SelectButton = new System.Windows.Forms.Button();
            this.NoteLabel = new System.Windows.Forms.Label();
            this.CurrentTabletLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.TabletDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // TabletDataGridView
            // 
            this.TabletDataGridView.AllowUserToAddRows = false;
            this.TabletDataGridView.AllowUserToDeleteRows = false;
            this.TabletDataGridView.AllowUserToOrderColumns = true;
            this.TabletDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TabletDataGridView.BackgroundColor = System.Drawing.SystemColors.ControlDark;
            this.TabletDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.TabletDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.TabletDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.TabletDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.TabletIDColumn,
        this.ImageColumn,
        this.ModelFamilyColumn,
        this.DescriptionColumn,
        this.IsLcdColumn,
        this.IniColumn});
            this.TabletDataGridView.Location = new System.Drawing.Point(21, 87);
            this.TabletDataGridView.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.TabletDataGridView.MultiSelect = false;
            this.TabletDataGridView.Name = "TabletDataGridView";
            this.TabletDataGridView.ReadOnly = true;
            this.TabletDataGridView.RowHeadersVisible = false;
            this.TabletDataGridView.RowTemplate.Height = 66;
            this.TabletDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.TabletDataGridView.Size = new System.Drawing.Size(570, 237);
            this.TabletDataGridView.TabIndex = 0;
            // 
            // TabletIDColumn
            // 
            this.TabletIDColumn.DataPropertyName = "id";
            this.TabletIDColumn.HeaderText = "TabletID";
            this.TabletIDColumn.Name = "TabletIDColumn";
            this.TabletIDColumn.ReadOnly = true;
            this.TabletIDColumn.Visible = false;
            // 
            // ImageColumn
            // 
            this.ImageColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.ImageColumn.DataPropertyName = "image";
            this.ImageColumn.HeaderText = "Image";
            this.ImageColumn.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Zoom;
            this.ImageColumn.MinimumWidth = 40;
            this.ImageColumn.Name = "ImageColumn";
            this.ImageColumn.ReadOnly = true;
            this.ImageColumn.ToolTipText = "Picture of the tablet";
            // 
            // ModelFamilyColumn
            // 
            this.ModelFamilyColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.ModelFamilyColumn.DataPropertyName = "model";
            this.ModelFamilyColumn.HeaderText = "Model";
            this.ModelFamilyColumn.Name = "ModelFamilyColumn";
            this.ModelFamilyColumn.ReadOnly = true;
            this.ModelFamilyColumn.ToolTipText = "Tablet model (found on the back)";
            this.ModelFamilyColumn.Width = 61;
            // 
            // DescriptionColumn
            // 
            this.DescriptionColumn.DataPropertyName = "description";
            this.DescriptionColumn.HeaderText = "Description";
            this.DescriptionColumn.Name = "DescriptionColumn";
            this.DescriptionColumn.ReadOnly = true;
            this.DescriptionColumn.ToolTipText = "Tablet model name";
            this.DescriptionColumn.Width = 150;
            // 
            // IsLcdColumn
            // 
            this.IsLcdColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.IsLcdColumn.DataPropertyName = "isLcd";
            this.IsLcdColumn.HeaderText = "Lcd";
            this.IsLcdColumn.Name = "IsLcdColumn";
            this.IsLcdColumn.ReadOnly = true;
            this.IsLcdColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.IsLcdColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.IsLcdColumn.ToolTipText = "Does the tablet have a LCD display";
            this.IsLcdColumn.Width = 51;
            // 
            // IniColumn
            // 
            this.IniColumn.DataPropertyName = "sigPlusIni";
            this.IniColumn.HeaderText = "SigPlus.ini";
            this.IniColumn.Name = "IniColumn";
            this.IniColumn.ReadOnly = true;
            this.IniColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.IniColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.IniColumn.Visible = false;
            // 
            // CloseButton
            // 
            this.CloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseButton.Location = new System.Drawing.Point(516, 344);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 1;
            this.CloseButton.Text = "&Cancel";
            this.CloseButton.UseVisualStyleBackColor = true;
            // 
            // SelectButton
            // 
            this.SelectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SelectButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.SelectButton.Location = new System.Drawing.Point(435, 344);
            this.SelectButton.Name = "SelectButton";
            this.SelectButton.Size = new System.Drawing.Size(75, 23);
            this.SelectButton.TabIndex = 2;
            this.SelectButton.Text = "&OK";
            this.SelectButton.UseVisualStyleBackColor = true;
            this.SelectButton.Click += new System.EventHandler(this.SelectButton_Click);
            // 
            // NoteLabel
            // 
            this.NoteLabel.Location = new System.Drawing.Point(18, 9);
            this.NoteLabel.Name = "NoteLabel";
            this.NoteLabel.Size = new System.Drawing.Size(592, 54);
            this.NoteLabel.TabIndex = 3;
            this.NoteLabel.Text = resources.GetString("NoteLabel.Text");
            // 
            // CurrentTabletLabel
            // 
            this.CurrentTabletLabel.AutoSize = true;
            this.CurrentTabletLabel.ForeColor = System.Drawing.Color.RoyalBlue;
            this.CurrentTabletLabel.Location = new System.Drawing.Point(18, 63);
            this.CurrentTabletLabel.Name = "CurrentTabletLabel";
            this.CurrentTabletLabel.Size = new System.Drawing.Size(88, 16);
            this.CurrentTabletLabel.TabIndex = 4;
            this.CurrentTabletLabel.Text = "Current tablet: ";
            // 
            // SelectSignatureDevice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 16.0f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(614, 379);
            this.Controls.Add(this.CurrentTabletLabel);
            this.Controls.Add(this.NoteLabel);
            this.Controls.Add(this.SelectButton);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.TabletDataGridView);
            this.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "SelectSignatureDevice";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Signature Tablet";
            this.Load += new System.EventHandler(this.SelectTablet_Load);
            ((System.ComponentModel.ISupportInitialize)(this.TabletDataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        internal System.Windows.Forms.DataGridView TabletDataGridView;
        internal System.Windows.Forms.Button CloseButton;
        internal System.Windows.Forms.Button SelectButton;
        internal System.Windows.Forms.Label NoteLabel;
        internal System.Windows.Forms.Label CurrentTabletLabel;

        private System.Windows.Forms.DataGridViewTextBoxColumn TabletIDColumn;
        private System.Windows.Forms.DataGridViewImageColumn ImageColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn ModelFamilyColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn DescriptionColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn IsLcdColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn IniColumn;
    }
}
