/*
 * Lays out a fixed, centered error dialog: three borderless read-only text areas above a scrolling
 * details box, and an OK button that Enter presses and that returns DialogResult.OK.
 */
using System.Windows.Forms;

namespace selbeVio.eSign
{
    /// <summary>
    /// Tells the user of an unexpected error: what happened, what it means, what to do, and the
    /// details under More.
    /// </summary>
    public class ExceptionForm : Form
    {
        internal RichTextBox ErrorRichTextBox;
        internal RichTextBox ScopeRichTextBox;
        internal RichTextBox ActionRichTextBox;
        internal TextBox MoreTextBox;
        internal Button OKButton;

        public ExceptionForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            ErrorRichTextBox = new RichTextBox { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(460, 50), ReadOnly = true, BorderStyle = BorderStyle.None, TabStop = false };
            ScopeRichTextBox = new RichTextBox { Location = new System.Drawing.Point(12, 68), Size = new System.Drawing.Size(460, 40), ReadOnly = true, BorderStyle = BorderStyle.None, TabStop = false };
            ActionRichTextBox = new RichTextBox { Location = new System.Drawing.Point(12, 114), Size = new System.Drawing.Size(460, 50), ReadOnly = true, BorderStyle = BorderStyle.None, TabStop = false };
            MoreTextBox = new TextBox { Location = new System.Drawing.Point(12, 170), Size = new System.Drawing.Size(460, 150), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            OKButton = new Button { Location = new System.Drawing.Point(397, 330), Size = new System.Drawing.Size(75, 23), Text = "OK", DialogResult = DialogResult.OK };
            AcceptButton = OKButton;
            ClientSize = new System.Drawing.Size(484, 365);
            Controls.AddRange(new Control[] { ErrorRichTextBox, ScopeRichTextBox, ActionRichTextBox, MoreTextBox, OKButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ExceptionForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "selbeVio.eSign Error";
        }
    }
}
