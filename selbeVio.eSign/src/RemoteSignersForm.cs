/*
 * Binds the form set's remote signers to an editable grid and closes with OK only when every
 * signer has a first name, last name and an email containing @; Cancel closes without checks.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace selbeVio.eSign
{
    /// <summary>
    /// Takes the name and email of each remote signer of the form set; OK needs all of them.
    /// </summary>
    public class RemoteSignersForm : Form
    {
        internal DataGridView RemoteSignersDataGridView;
        internal Button OKButton;
        internal Button CancelFormButton;

        public RemoteSignersForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be set before the form loads, since OnLoad binds its signers.
        /// </summary>
        public FormSet PackageFormSet { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RemoteSignersDataGridView.DataSource = new BindingList<RemoteDocumentSigner>(PackageFormSet.RemoteDocumetSigners);
            // Columns are found by property name; the signer type and number stay fixed so only
            // the person's details are edited.
            RemoteSignersDataGridView.Columns["SignerType"].ReadOnly = true;
            RemoteSignersDataGridView.Columns["SignerNumber"].ReadOnly = true;
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // Commits the cell being edited so the check sees its value.
            RemoteSignersDataGridView.EndEdit();
            if (PackageFormSet.RemoteDocumetSigners.Any(s => string.IsNullOrWhiteSpace(s.FirstName) || string.IsNullOrWhiteSpace(s.LastName) || string.IsNullOrWhiteSpace(s.Email) || !s.Email.Contains("@")))
            {
                MessageBox.Show(this, "Enter the first name, last name and email address of each remote signer.", "Remote Signers", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            RemoteSignersDataGridView = new DataGridView { Name = "RemoteSignersDataGridView", Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(560, 200), AllowUserToAddRows = false, AllowUserToDeleteRows = false, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            OKButton = new Button { Name = "OKButton", Text = "OK", Location = new System.Drawing.Point(416, 224), Size = new System.Drawing.Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            OKButton.Click += OKButton_Click;
            CancelFormButton = new Button { Name = "CancelFormButton", Text = "Cancel", Location = new System.Drawing.Point(497, 224), Size = new System.Drawing.Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            AcceptButton = OKButton;
            CancelButton = CancelFormButton;
            ClientSize = new System.Drawing.Size(584, 259);
            Controls.AddRange(new Control[] { RemoteSignersDataGridView, OKButton, CancelFormButton });
            Name = "RemoteSignersForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Remote Signers";
        }
    }
}
