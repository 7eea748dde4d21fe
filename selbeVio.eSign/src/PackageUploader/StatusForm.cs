/*
 * Shows the package manager's transfer queue in a grid and lets the user cancel one package. On
 * load, the grid binds to EsignEnvironment.PackageManager.Packages, and the generated columns are
 * renamed and resized. The cancel handler allows only Queued or Error packages and asks for
 * confirmation before acting.
 */
using selbeVio.eSign.Properties;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace selbeVio.eSign.PackageUploader
{
    public class StatusForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView PackageDataGridView;
        private System.Windows.Forms.Button CancelPackageButton;
        private System.Windows.Forms.Button CloseFormButton;

        public StatusForm()
        {
            InitializeComponent();
        }

        private void StatusForm_Load(object sender, System.EventArgs e)
        {
            // Columns are generated from the bound item's properties, so each name looked up below
            // must match a property; an unknown name returns a null column and throws.
            this.PackageDataGridView.DataSource = EsignEnvironment.PackageManager.Packages;
            this.PackageDataGridView.Columns["ReceiptNumber"].AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.PackageDataGridView.Columns["ReceiptNumber"].HeaderText = "Receipt Number";
            this.PackageDataGridView.Columns["UploadException"].Width = 150;
            this.PackageDataGridView.Columns["UploadException"].HeaderText = "Transfer Exception";
            this.PackageDataGridView.Columns["FirstAttemptTime"].AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.PackageDataGridView.Columns["FirstAttemptTime"].HeaderText = "First Attempt";
            this.PackageDataGridView.Columns["LastAttemptTime"].AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.PackageDataGridView.Columns["LastAttemptTime"].HeaderText = "Last Attempt";
            this.PackageDataGridView.Columns["ArchivePath"].HeaderText = "Location";
            this.PackageDataGridView.Columns["Status"].AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
        }

        private void CloseFormButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void CancelPackageButton_Click(object sender, System.EventArgs e)
        {
            // Nothing is selected, for example when the queue is empty.
            if (PackageDataGridView.SelectedRows.Count == 0)
                return;

            // MultiSelect is off and selection is full-row, so the first selected row is the only
            // one; its bound item is taken as the package.
            QueuedPackage package = (QueuedPackage)this.PackageDataGridView[0, this.PackageDataGridView.SelectedRows[0].Index].OwningRow.DataBoundItem;
            // The receipt number is kept to compare with the selection after the dialog closes.
            string receiptNumber = package.ReceiptNumber;

            if (package.Status != PackageManager.TransferStatus.Queued && package.Status != PackageManager.TransferStatus.Error)
            {
                MessageBox.Show(this, "Packages can be cancelled if the status is Error or Queued.", "Cancel Package Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // Button2 makes No the default, so pressing Enter does not cancel.
            if (MessageBox.Show(this, "Are you sure you want to cancel the selected package?", "Cancel Package Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // The grid can change while the modal dialog is open, so the selection is read
                // again.
                if (PackageDataGridView.SelectedRows.Count == 0)
                    return;

                package = (QueuedPackage)this.PackageDataGridView[0, this.PackageDataGridView.SelectedRows[0].Index].OwningRow.DataBoundItem;

                // Cancels only if the same package is still selected; otherwise nothing happens.
                if (package.ReceiptNumber == receiptNumber)
                    EsignEnvironment.PackageManager.Cancel(receiptNumber);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a read-only single-row grid anchored on all sides, two buttons anchored
        /// bottom-right, and the Load handler that binds the data.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusForm));
            this.PackageDataGridView = new System.Windows.Forms.DataGridView();
            this.CancelPackageButton = new System.Windows.Forms.Button();
            this.CloseFormButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)this.PackageDataGridView).BeginInit();
            this.SuspendLayout();
            //
            // PackageDataGridView
            //
            this.PackageDataGridView.AllowUserToAddRows = false;
            this.PackageDataGridView.AllowUserToDeleteRows = false;
            this.PackageDataGridView.AllowUserToResizeRows = false;
            this.PackageDataGridView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.PackageDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.PackageDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.PackageDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.PackageDataGridView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.PackageDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.PackageDataGridView.Location = new System.Drawing.Point(12, 12);
            this.PackageDataGridView.MultiSelect = false;
            this.PackageDataGridView.Name = "PackageDataGridView";
            this.PackageDataGridView.ReadOnly = true;
            this.PackageDataGridView.RowHeadersVisible = false;
            this.PackageDataGridView.RowTemplate.Height = 18;
            this.PackageDataGridView.RowTemplate.ReadOnly = true;
            this.PackageDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.PackageDataGridView.Size = new System.Drawing.Size(737, 175);
            this.PackageDataGridView.TabIndex = 0;
            //
            // CancelPackageButton
            //
            this.CancelPackageButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.CancelPackageButton.Location = new System.Drawing.Point(523, 205);
            this.CancelPackageButton.Name = "CancelPackageButton";
            this.CancelPackageButton.Size = new System.Drawing.Size(145, 23);
            this.CancelPackageButton.TabIndex = 1;
            this.CancelPackageButton.Text = "Cancel Selected Package";
            this.CancelPackageButton.UseVisualStyleBackColor = true;
            this.CancelPackageButton.Click += new System.EventHandler(this.CancelPackageButton_Click);
            //
            // CloseFormButton
            //
            this.CloseFormButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.CloseFormButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseFormButton.Location = new System.Drawing.Point(674, 205);
            this.CloseFormButton.Name = "CloseFormButton";
            this.CloseFormButton.Size = new System.Drawing.Size(75, 23);
            this.CloseFormButton.TabIndex = 2;
            this.CloseFormButton.Text = "&Close";
            this.CloseFormButton.UseVisualStyleBackColor = true;
            this.CloseFormButton.Click += new System.EventHandler(this.CloseFormButton_Click);
            //
            // StatusForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(761, 239);
            this.Controls.Add(this.CloseFormButton);
            this.Controls.Add(this.CancelPackageButton);
            this.Controls.Add(this.PackageDataGridView);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "StatusForm";
            this.Text = "Package Transfer Status";
            this.Load += new System.EventHandler(this.StatusForm_Load);
            ((System.ComponentModel.ISupportInitialize)this.PackageDataGridView).EndInit();
            this.ResumeLayout(false);
        }
    }
}
