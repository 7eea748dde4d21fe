using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
namespace selbeVio.eSign
{
    [DesignerGenerated()]
    public partial class PagesToViewForm : Form
    {
        private Container components;

        //Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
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
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PagesToViewForm));
            PagesToViewGridView = new DataGridView();
            ViewPictureBox = new PictureBox();
            ViewLabel = new Label();
            ArchiveNoteLabel = new Label();
            PageNumberColumn = new DataGridViewTextBoxColumn();
            DocumentTypeDescriptionColumn = new DataGridViewTextBoxColumn();
            FormDescriptionColumn = new DataGridViewTextBoxColumn();
            ViewPageColumn = new DataGridViewLinkColumn();
            ((ISupportInitialize)PagesToViewGridView).BeginInit();
            ((ISupportInitialize)ViewPictureBox).BeginInit();
            SuspendLayout();
            // 
            // PagesToViewGridView
            // 
            PagesToViewGridView.AllowUserToAddRows = false;
            PagesToViewGridView.AllowUserToDeleteRows = false;
            PagesToViewGridView.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
            dataGridViewCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle.BackColor = SystemColors.Control;
            dataGridViewCellStyle.Font = new Font("Trebuchet MS", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            dataGridViewCellStyle.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle.WrapMode = DataGridViewTriState.False;
            PagesToViewGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;
            PagesToViewGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            PagesToViewGridView.Columns.AddRange(new DataGridViewColumn[] { PageNumberColumn, DocumentTypeDescriptionColumn, FormDescriptionColumn, ViewPageColumn });
            PagesToViewGridView.Location = new Point(13, 79);
            PagesToViewGridView.Margin = new Padding(3, 4, 3, 4);
            PagesToViewGridView.MultiSelect = false;
            PagesToViewGridView.Name = "PagesToViewGridView";
            PagesToViewGridView.ReadOnly = true;
            PagesToViewGridView.RowHeadersVisible = false;
            PagesToViewGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            PagesToViewGridView.Size = new Size(483, 225);
            PagesToViewGridView.TabIndex = 0;
            PagesToViewGridView.CellContentClick += new DataGridViewCellEventHandler(PagesToViewGridView_CellContentClick);
            // 
            // ViewPictureBox
            // 
            ViewPictureBox.BackColor = Color.Transparent;
            ViewPictureBox.Image = Properties.Resources.document_view;
            ViewPictureBox.Location = new Point(13, 15);
            ViewPictureBox.Margin = new Padding(3, 4, 3, 4);
            ViewPictureBox.Name = "ViewPictureBox";
            ViewPictureBox.Size = new Size(32, 39);
            ViewPictureBox.TabIndex = 1;
            ViewPictureBox.TabStop = false;
            // 
            // ViewLabel
            // 
            ViewLabel.AutoSize = true;
            ViewLabel.Location = new Point(52, 11);
            ViewLabel.Name = "ViewLabel";
            ViewLabel.Size = new Size(235, 16);
            ViewLabel.TabIndex = 2;
            ViewLabel.Text = "The pages listed below have not been viewed.";
            // 
            // ArchiveNoteLabel
            // 
            ArchiveNoteLabel.AutoSize = true;
            ArchiveNoteLabel.Font = new Font("Trebuchet MS", 8.25f, FontStyle.Italic, GraphicsUnit.Point, (byte)0);
            ArchiveNoteLabel.Location = new Point(52, 34);
            ArchiveNoteLabel.Name = "ArchiveNoteLabel";
            ArchiveNoteLabel.Size = new Size(403, 16);
            ArchiveNoteLabel.TabIndex = 3;
            ArchiveNoteLabel.Text = "Note: All pages require viewing before the document package can be archived.";
            // 
            // PageNumberColumn
            // 
            PageNumberColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            PageNumberColumn.DataPropertyName = "ViewPageIndex";
            PageNumberColumn.HeaderText = "Page Number";
            PageNumberColumn.Name = "PageNumberColumn";
            PageNumberColumn.ReadOnly = true;
            PageNumberColumn.Width = 97;
            // 
            // DocumentTypeDescriptionColumn
            // 
            DocumentTypeDescriptionColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            DocumentTypeDescriptionColumn.DataPropertyName = "DocumentTypeDescription";
            DocumentTypeDescriptionColumn.HeaderText = "Document";
            DocumentTypeDescriptionColumn.Name = "DocumentTypeDescriptionColumn";
            DocumentTypeDescriptionColumn.ReadOnly = true;
            DocumentTypeDescriptionColumn.Width = 150;
            // 
            // FormDescriptionColumn
            // 
            FormDescriptionColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            FormDescriptionColumn.DataPropertyName = "FormDescription";
            FormDescriptionColumn.HeaderText = "Form";
            FormDescriptionColumn.Name = "FormDescriptionColumn";
            FormDescriptionColumn.ReadOnly = true;
            FormDescriptionColumn.Width = 150;
            // 
            // ViewPageColumn
            // 
            ViewPageColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            ViewPageColumn.DataPropertyName = "FilePageIndex";
            ViewPageColumn.HeaderText = "View Page";
            ViewPageColumn.Name = "ViewPageColumn";
            ViewPageColumn.ReadOnly = true;
            ViewPageColumn.Text = "View";
            ViewPageColumn.UseColumnTextForLinkValue = true;
            ViewPageColumn.Width = 64;
            // 
            // PagesToViewForm
            // 
            AutoScaleDimensions = new SizeF(96.0f, 96.0f);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoSize = true;
            ClientSize = new Size(508, 319);
            Controls.Add(ArchiveNoteLabel);
            Controls.Add(ViewLabel);
            Controls.Add(ViewPictureBox);
            Controls.Add(PagesToViewGridView);
            Font = new Font("Trebuchet MS", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(3, 4, 3, 4);
            Name = "PagesToViewForm";
            Text = "Pages To View";
            Load += new System.EventHandler(PagesToViewForm_Load);
            ((ISupportInitialize)PagesToViewGridView).EndInit();
            ((ISupportInitialize)ViewPictureBox).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        internal DataGridView PagesToViewGridView;
        internal PictureBox ViewPictureBox;
        internal Label ViewLabel;
        internal Label ArchiveNoteLabel;
        private DataGridViewTextBoxColumn PageNumberColumn;
        private DataGridViewTextBoxColumn DocumentTypeDescriptionColumn;
        private DataGridViewTextBoxColumn FormDescriptionColumn;
        private DataGridViewLinkColumn ViewPageColumn;
    }
}
