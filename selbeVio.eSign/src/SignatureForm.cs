/*
 * Captures one signature at a time through AcquisitionControl1 and reports the outcome to the
 * owner through events. The constructor brings up the signature system and subscribes to the
 * control's start and done acquisition events. Once the form is shown, SignActiveArea writes the
 * title to the pad LCD, starts acquisition and raises Signature_Begin. A successful acquisition
 * enables Accept and Erase. Accept, Skip and Cancel each finish by raising Signature_Complete with
 * their own result. ActiveArea must be set before the form loads with a working device, because
 * the Skip button logic reads the area's zone setting.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Microsoft.VisualBasic;

using selbeVio.Common.ClientTools;
using selbeVio.Common.FormLibrary;
using selbeVio.SignatureAcquisition;

namespace selbeVio.eSign
{
    public partial class SignatureForm : Form
    {
        #region Delegates and Events

        /// <summary>
        /// Handlers receive the current ActiveArea, which is passed as it stands, including null if
        /// it was never set.
        /// </summary>
        internal delegate void Signature_BeginEventHandler(PageSignature currentArea);

        /// <summary>
        /// Raised from SignActiveArea even when the signature system is not initialized, so it does
        /// not prove that acquisition started.
        /// </summary>
        internal event Signature_BeginEventHandler Signature_Begin;

        /// <summary>
        /// The result is Signed only after a valid signature, Skipped from the Skip button, and
        /// Cancelled from the Cancel button.
        /// </summary>
        internal delegate void Signature_CompleteEventHandler(SignatureResult result);

        /// <summary>
        /// On Signed, SignatureData and, on a tablet PC, ActiveArea.ImageBytes are already updated
        /// before the event fires.
        /// </summary>
        internal event Signature_CompleteEventHandler Signature_Complete;

        /// <summary>
        /// The signer number arrives as an int parsed from the clicked menu item's string tag.
        /// </summary>
        internal delegate void SignerType_ChangedEventHandler(string signerType, int signerNumber);

        /// <summary>
        /// Raised only when the clicked signer differs from the one that was checked before the
        /// click.
        /// </summary>
        internal event SignerType_ChangedEventHandler SignerType_Changed;

        #endregion  Delegates and Events

        /// <summary>
        /// Holds the composed title with the signer suffix, not the raw value passed to the setter.
        /// </summary>
        string mDocumentTitle = string.Empty;

        /// <summary>
        /// Signature form constructor.
        /// </summary>
        public SignatureForm()
        {
            Log.WriteEntry(3, "Signature form instantiating.");

            // Required by the Windows Form Designer
            InitializeComponent();
            // Set after InitializeComponent because the designer assigns null to Log.
            AcquisitionControl1.Log = Log.Logger;

            // Update the tablet settings (if necessary) to match the new XML tablet spec.
            TabletTools.UpdateTabletSettingsFile();

            // Bring up the signature system.
            Log.WriteEntry(3, "Initializing Signature system.");
            // This runs before any caller can set ShowLogoOnClose, so the logo setting here is the
            // default false until the system is initialized again from device selection.
            InitializeSignatureSystem();

            // Subscribe to SigCaptX control events.
            AcquisitionControl1.SignatureSystem_StartAcquiring += StartAcquisition;
            // StartAcquisition restores stored data into the control, and SignatureComplete
            // enables Accept and Erase.
            AcquisitionControl1.SignatureSystem_DoneAcquiring += SignatureComplete;

            Log.WriteEntry(3, "Signature form instantiated.");
        }

        #region Public Events

        /// <summary>
        /// Capture the Load event to initialize display items.
        /// </summary>
        public void SignatureForm_Load(object sender, EventArgs e)
        {
            // Accept and Erase begin disabled; only a successful done-acquiring event turns them
            // on, since EnableButtons(true) leaves them untouched.
            AcceptSignatureButton.Enabled = false;
            EraseToolStripButton.Enabled = false;

            // If the device failed, the user chooses between opening device selection (Yes) and
            // continuing with buttons disabled (No).
            if (AcquisitionControl1.SignatureSystemInitialized)
            {
                EnableButtons(true);
            }
            else if (ShowDeviceError() == DialogResult.Yes)
            {
                ShowSelectSignatureDevice();
            }
            else
            {
                // The signature device is not working, so disable the buttons.
                EnableButtons(false);
            }

            // Clears any picture so AcquisitionControl1 is what shows in the signature panel.
            HideSignatureBitmap();
        }

        public void SignatureForm_Shown(object sender, EventArgs e)
        {
            // Acquisition starts on Shown so the form is visible when the pad becomes active.
            SignActiveArea();
        }
        #endregion  Public Events

        public bool SignatureSystemInitialized => AcquisitionControl1.SignatureSystemInitialized;

        /// <summary>
        /// Read only inside InitializeSignatureSystem, so a change takes effect at the next
        /// initialization.
        /// </summary>
        public bool ShowLogoOnClose { get; set; }

        /// <summary>
        /// The last accepted signature data. Erase sets it to empty, and it is pushed back into the
        /// control when acquisition starts in SignerType or Area mode.
        /// </summary>
        public string SignatureData { get; set; }

        public string DocumentTitle
        {
            get => mDocumentTitle;

            // Composes the title from the current ActiveArea, so set ActiveArea first. For
            // example, "Lease" with signer type "buyer" and number 2 gives "Lease - Buyer (2)";
            // with no area it gives "Lease - ". Reading the value and writing it back appends the
            // suffix again.
            set => mDocumentTitle = $"{value} - {GetSignerText(ActiveArea)}";
        }

        /// <summary>
        /// Decides whether Skip is enabled when the active area's zone setting is Formset.
        /// </summary>
        public bool FormsetSignatureSkipSetting { get; set; }

        public enum SignBy
        {
            Page = 0,
            Document = 1,
            SignerType = 2,
            FreeFormArea = 98,
            Area = 99
        }

        SignBy mSigningBy;
        public SignBy SigningBy
        {
            get => mSigningBy;
            set
            {
                Log.WriteEntry(3, $"Setting sign mode to {value}");

                mSigningBy = value;

                // Both comparisons are evaluated because | is used, but the result matches ||; the
                // signer dropdown is hidden in both area modes.
                SignerToolStripButton.Visible = !(
                    (mSigningBy == SignBy.Area) | (mSigningBy == SignBy.FreeFormArea)
                    );

                // Free-form mode shows the date stamp checkbox at y 59, so the panel moves from y
                // 47 to y 86 and the form grows from 319 to 354 pixels tall to make room.
                if (mSigningBy == SignBy.FreeFormArea)
                {
                    AddDateStampCheckBox.Visible = true;

                    SignaturePanel.Location = new Point(12, 86);
                    Size = new Size(422, 354);
                }
                else
                {
                    AddDateStampCheckBox.Visible = false;

                    SignaturePanel.Location = new Point(12, 47);
                    Size = new Size(422, 319);
                }

                Log.WriteEntry(2, "Exit Set SignBy()");
            }
        }

        public enum SignatureResult
        {
            Signed = 0,
            Skipped = 1,
            Cancelled = 2
        }

        PageSignature mActiveArea;

        /// <summary>
        /// The current signature area.
        /// </summary>
        public PageSignature ActiveArea
        {
            get => mActiveArea;

            set
            {
                string todisplay = "";
                string[] nameAndNumber = new string[2];

                Log.WriteEntry(2, "Enter Set ActiveArea()");

                mActiveArea = value;

                Log.WriteEntry(3, $"Setting info label...");
                // For example, signer type "witness" with number 1 gives the caption "Add
                // Signature - Witness (1)" and the label "Witness (1) please sign the document
                // using the signature pad."
                todisplay = GetSignerText(value);
                if (string.IsNullOrEmpty(todisplay))
                {
                    Text = "Add Signature";
                    todisplay = "Please sign the document using the signature pad.";
                }
                else
                {
                    Text = $"Add Signature - {todisplay}";
                    todisplay += " please sign the document using the signature pad.";
                }

                TitleLabel.Text = todisplay;
                Log.WriteEntry(3, $"Info label set to {todisplay}");

                // Recomputes Skip from the new area's zone setting.
                UpdateSkipButton(true);

                Log.WriteEntry(3, $"Setting Signers in the Sign toolbar button...");

                // Each dropdown item's Tag is read as a two-element string array of signer type
                // and number text; int.Parse throws if the number text is not numeric.
                foreach (ToolStripMenuItem myItem in SignerToolStripButton.DropDownItems)
                {
                    nameAndNumber = (string[])myItem.Tag;

                    // Only the item whose type (compared case-sensitively) and number match the
                    // new area is checked; all others are unchecked.
                    myItem.Checked =
                        (nameAndNumber[0] == mActiveArea.SignerType) &&
                        (int.Parse(nameAndNumber[1]) == mActiveArea.SignerNumber);

                    Log.WriteEntry(3,
                        $"Signer {nameAndNumber[0]} ({nameAndNumber[1]}) is enabled {myItem.Checked}");
                }

                // Type and number are concatenated as a key, e.g. "Buyer" and 2 give "Buyer2"; the
                // picture is cleared only when this key changes, so areas for the same signer keep
                // the shown image.
                var signer = $"{mActiveArea.SignerType}{mActiveArea.SignerNumber}";
                if (mCurrentSignerTypeNumber != signer)
                {
                    HideSignatureBitmap();

                    mCurrentSignerTypeNumber = signer;
                }

                Log.WriteEntry(2, "Exit Set ActiveArea()");
            }
        }

        /// <summary>
        /// Starts empty so the first area with a non-empty key clears the picture box.
        /// </summary>
        string mCurrentSignerTypeNumber = "";

        /// <summary>
        /// Get the current signature image.
        /// </summary>
        /// <param name="area">Size of image (in signature control units).</param>
        /// <param name="pagePixelWidth">Page size of image (in page pixel)s.</param>
        /// <returns>Signature bitmap, 32-bit ARGB so that its callers' MakeTransparent works under Mono
        /// whatever pixel format the pad gives.</returns>
        public Bitmap SignatureBitmap(Rectangle area, int pagePixelWidth)
        {
            // The pad image is disposed once copied; the returned bitmap belongs to the caller,
            // who must dispose it.
            using (Bitmap padImage = AcquisitionControl1.GetSignatureImage(area, pagePixelWidth))
                return new Bitmap(padImage);
        }

        /// <summary>
        /// Shut down and configure the signature system.
        /// </summary>
        void InitializeSignatureSystem()
        {
            // Any exception is reported to the user and swallowed, so callers check
            // SignatureSystemInitialized afterwards instead of relying on an exception.
            try
            {
                // If an existing tablet settings file is not available, default the required tablet.
                if (!File.Exists(TabletTools.TabletSettingsPath))
                {
                    // When no settings file exists yet, a default tablet from the server's tablet
                    // list is written to the settings path.
                    SignatureDeviceTools.GetDefaultTablet(
                        ServerTools.AllData.tablets, TabletTools.TabletSettingsPath);
                }

                // The signature area will always be displayed.
                AcquisitionControl1.ShowSignatureArea = true;
                // Uses the current property value, so later initializations from device selection
                // pick up a changed setting.
                AcquisitionControl1.ShowLogo = ShowLogoOnClose;

                if (EsignEnvironment.QALevel == EsignEnvironment.QAMode.SimulateSignatureTablet)
                {
                    // In the simulate-tablet QA mode the control is told to simulate a tablet
                    // instead of using a real device.
                    AcquisitionControl1.SimulateTablet = true;
                }

                // Initialization reads the settings file, which the device selection dialog may
                // have just rewritten.
                AcquisitionControl1.InitializeSignatureSystem(TabletTools.TabletSettingsPath);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(3, $"Error initializing signature system: {ex}");
                MessageBox.Show(this, "Exception configuring signature system: " + ex.Message,
                        "Signature System Configuration Failed", MessageBoxButtons.OK,
                        MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Loops until the device works or the user gives up. A non-OK dialog result restores the
        /// configured system. OK switches devices and retries. If it still fails, Yes in the error
        /// prompt reopens the dialog and No leaves signing disabled.
        /// </summary>
        void ShowSelectSignatureDevice()
        {
            DialogResult selectResult;

            // The user wants to switch the signature system.
            SelectSignatureDevice SelectSigDev = new SelectSignatureDevice(
                ServerTools.AllData.tablets, TabletTools.TabletSettingsPath, AcquisitionControl1);

            // Acquisition is cancelled and the form hidden while the dialog is open; every exit
            // from the loop reaches Show below.
            AcquisitionControl1.CancelAcquisition();
            Hide();

            do
            {
                // The dialog is owned by MainForm.Default because this form is hidden at this
                // point.
                selectResult = SelectSigDev.ShowDialog(MainForm.Default);

                if (selectResult != DialogResult.OK)
                {
                    // Bring the configured signature system back up.
                    InitializeSignatureSystem();
                    if (AcquisitionControl1.SignatureSystemInitialized)
                    {
                        RestartSigning();
                    }

                    break;
                }

                // Switch and restart the signature system.
                InitializeSignatureSystem();

                if (AcquisitionControl1.SignatureSystemInitialized)
                {
                    RestartSigning();
                    break;
                }

                if (ShowDeviceError() == DialogResult.No)
                {
                    EnableButtons(false);
                    // Called after disabling so Skip can still be enabled from the zone setting,
                    // letting the user skip without a working device.
                    UpdateSkipButton(true);
                    break;
                }
            }
            while (true);

            Show();

            // ShowDialog does not dispose the dialog, so it is released here after the loop.
            SelectSigDev.Dispose();
        }

        /// <summary>
        /// Reset the signature display and restart signing the active area.
        /// </summary>
        void RestartSigning()
        {
            // Accept and Erase stay disabled until the restarted acquisition succeeds;
            // SignActiveArea raises Signature_Begin again.
            HideSignatureBitmap();
            AcceptSignatureButton.Enabled = false;
            EraseToolStripButton.Enabled = false;
            EnableButtons(true);
            SignActiveArea();
        }

        DialogResult ShowDeviceError()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("eSign is unable to access the signature tablet.  Check that the tablet is plugged into the correct port.");
            sb.Append(Environment.NewLine);
            sb.Append("Would you like to select and configure a different tablet?");

            // The default button is No, so pressing Enter declines device selection.
            return MessageBox.Show(this, sb.ToString(),
                "Tablet Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        }

        internal void WriteDocumentTitleToLcd()
        {
            Log.WriteEntry(2, "Enter WriteDocumentTitleToLcd()");

            // Clears the pad LCD and writes DocumentTitle at position 0,0.
            AcquisitionControl1.ShowText(new DisplayParameters(
                DisplayParameters.DisplayDestination.InkPadLcd,
                DisplayParameters.DisplayMode.Clear, 0, 0, DocumentTitle));

            Log.WriteEntry(2, "Exit WriteDocumentTitleToLcd()");
        }

        string GetSignerText(PageSignature signatureArea)
        {
            string todisplay = "";

            if ((signatureArea != null) && (!string.IsNullOrEmpty(signatureArea.SignerType)))
            {
                // Converts to proper case, e.g. "primary buyer" becomes "Primary Buyer".
                todisplay = Strings.StrConv(signatureArea.SignerType, VbStrConv.ProperCase);
                if (!string.IsNullOrEmpty(signatureArea.SignerNumber.ToString()))
                {
                    todisplay += " (" + signatureArea.SignerNumber.ToString() + ")";
                }
            }
            else
            {
                todisplay = string.Empty;
            }

            return todisplay;
        }

        internal void SignActiveArea()
        {
            if (AcquisitionControl1.SignatureSystemInitialized)
            {
                WriteDocumentTitleToLcd();

                // Non-empty data keeps the shown picture, because the StartAcquisition handler
                // restores that data in SignerType and Area modes.
                if (string.IsNullOrEmpty(SignatureData))
                {
                    HideSignatureBitmap();
                }

                AcquisitionControl1.StartAcquisition();
            }

            // Raised whether or not the device is initialized.
            Signature_Begin?.Invoke(ActiveArea);
        }

        internal void ShutdownSignatureSystem()
        {
            // Passes through to the control's shutdown, under the name as it stands.
            AcquisitionControl1.ShutdowmSignatureSystem();
        }

        internal void SignerButton_Click(object sender, EventArgs e)
        {
            string[] selectedSinger = new string[2];
            string[] clickedSigner = new string[2];

            var menuItem = (ToolStripMenuItem)sender;

            // Records the previously checked signer's tag, then checks only the clicked item.
            foreach (ToolStripMenuItem subItem in SignerToolStripButton.DropDownItems)
            {
                if (subItem.Checked)
                {
                    selectedSinger = (string[])subItem.Tag;
                }

                subItem.Checked = (subItem == menuItem);
            }

            clickedSigner = (string[])menuItem.Tag;

            // With nothing checked before, the recorded array holds nulls, so any click counts as
            // a change. For example, going from Buyer 1 to Buyer 2 raises the event with ("Buyer",
            // 2).
            if ((clickedSigner[0] != selectedSinger[0]) ||
                (clickedSigner[1] != selectedSinger[1]))
            {
                SignerType_Changed?.Invoke(clickedSigner[0], int.Parse(clickedSigner[1]));

                HideSignatureBitmap();
            }
        }

        public void AcceptSignatureButton_Click(object sender, EventArgs e)
        {
            // Accept, Erase and Skip are disabled while the signature is processed; the
            // EnableButtons(true) call at the end restores only Skip.
            EnableButtons(false);

            if (AcquisitionControl1.IsSignatureValid())
            {
                if (SigningBy == SignBy.FreeFormArea)
                {
                    // Only free-form areas record the checkbox as the area's ShowDateSigned flag.
                    ActiveArea.ShowDateSigned = AddDateStampCheckBox.Checked;
                }

                SignatureData = AcquisitionControl1.SignatureData;

                // An image is only built on a tablet PC with non-empty data.
                if ((SignatureData.Length > 0) && AcquisitionControl1.IsTabletPC)
                {
                    // The image is rendered at the picture box size, 720 by 144, scaled against
                    // the area's page width in pixels.
                    using(var signatureImage = SignatureBitmap(
                            new Rectangle(new Point(0, 0), signaturePictureBox.Size),
                            ActiveArea.Area.Width))
                        {
                            // White becomes transparent so only the ink shows when the image is
                            // placed on the page.
                            signatureImage.MakeTransparent(Color.White);
                            ActiveArea.ImageBytes = ImageTools.BitmapToBytes(signatureImage);
                            // ShowSignatureBitmap clones the image, so disposing it at the end of
                            // the using block is safe.
                            ShowSignatureBitmap(signatureImage);
                        }
                }
                else
                {
                    HideSignatureBitmap();
                }

                Signature_Complete?.Invoke(SignatureResult.Signed);
            }
            else
            {
                MessageBox.Show(this, "Please sign the signature pad to continue.",
                    "Signature Not Found", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                // Only Accept is re-enabled after an invalid attempt; Erase stays disabled.
                AcceptSignatureButton.Enabled = true;
            }

            EnableButtons(true);
        }

        /// <summary>
        /// Show a bitmap for the signature area.
        /// </summary>
        /// <param name="signatureImage">Image of the correct size to show the signature.</param>
        void ShowSignatureBitmap(Bitmap signatureImage)
        {
            try
            {
                // The clone is kept because the caller disposes the original; HideSignatureBitmap
                // later disposes this copy.
                var imageCopy = (Bitmap) signatureImage.Clone();
                signaturePictureBox.Visible = true;
                signaturePictureBox.BringToFront();
                signaturePictureBox.Image = imageCopy;
                signaturePictureBox.Show();
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unexpected error showing Signature Picture Box.");
            }
        }

        /// <summary>
        /// Hide showing a bitmap for the signature area.
        /// </summary>
        void HideSignatureBitmap()
        {
            try
            {
                if (signaturePictureBox != null)
                {
                    // Both the picture box and AcquisitionControl1 sit at 0,0 in the signature
                    // panel, so sending it to the back reveals the control.
                    signaturePictureBox.SendToBack();
                    signaturePictureBox.Visible = false;
                    signaturePictureBox.Hide();

                    if (signaturePictureBox.Image != null)
                    {
                        // The image is detached before disposal so the box never paints a disposed
                        // image.
                        Image shownImage = signaturePictureBox.Image;
                        signaturePictureBox.Image = null;
                        shownImage.Dispose();
                    }

                    Log.WriteEntry(1, "Signature PictureBox Hidden.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unexpected error hiding Signature Picture Box.");
            }
        }

        public void SkipToolStripButton_Click(object sender, EventArgs e)
        {
            // Accept's state is remembered because EnableButtons(false) clears it and
            // EnableButtons(true) does not restore it; Erase is left disabled.
            bool selected = AcceptSignatureButton.Enabled;

            EnableButtons(false);
            HideSignatureBitmap();
            AcquisitionControl1.CancelAcquisition();
            Signature_Complete?.Invoke(SignatureResult.Skipped);
            EnableButtons(true);
            AcceptSignatureButton.Enabled = selected;
        }

        public void EraseToolStripButton_Click(object sender, EventArgs e)
        {
            EnableButtons(false);
            HideSignatureBitmap();
            // Clearing the data first makes the start handler push empty data into the control,
            // which clears the pad in SignerType and Area modes.
            SignatureData = string.Empty;
            AcquisitionControl1.StartAcquisition();
            EnableButtons(true);
        }

        public void CancelToolStripButton_Click(object sender, EventArgs e)
        {
            // Buttons are left as they are and the form is not closed; the Cancelled handler
            // decides what happens next.
            HideSignatureBitmap();
            AcquisitionControl1.CancelAcquisition();
            Signature_Complete?.Invoke(SignatureResult.Cancelled);
        }

        public void TabletToolStripButton_Click(object sender, EventArgs e)
        {
            Hide();
            ShowSelectSignatureDevice();
        }

        #region SigCaptX Events

        void SignatureComplete(object sender, DoneAcquiringEventArgs args)
        {
            if (args.Success)
            {
                AcceptSignatureButton.Enabled = true;
                EraseToolStripButton.Enabled = true;
            }
        }

        void StartAcquisition(object sender, StartAcquiringEventArgs args)
        {
            // Only SignerType and Area modes restore the stored data; other modes start from
            // whatever the control already holds.
            if ((SigningBy == SignBy.SignerType) | (SigningBy == SignBy.Area))
            {
                AcquisitionControl1.SignatureData = SignatureData;
            }
        }
        #endregion SigCaptX Events

        #region Private methods

        void EnableButtons(bool enabled)
        {
            // Enabling never touches Accept or Erase, which depend on acquisition success.
            if (enabled == false)
            {
                AcceptSignatureButton.Enabled = enabled;
                EraseToolStripButton.Enabled = enabled;
            }

            UpdateSkipButton(enabled);

            //Update the display with status.
            Application.DoEvents();
        }

        private void UpdateSkipButton(bool enabled)
        {
            bool skip = false;

            Log.WriteEntry(2, "Enter UpdateSkipButton()");

            // Formset uses FormsetSignatureSkipSetting, Required gives false, and Optional gives
            // true. Any other zone value, or a disabled call, leaves Skip disabled.
            if (enabled)
            {
                if (mActiveArea.ZoneSetting == Signature.SignatureZoneSetting.Formset)
                {
                    skip = FormsetSignatureSkipSetting;
                }
                else if (mActiveArea.ZoneSetting == Signature.SignatureZoneSetting.Required)
                {
                    skip = false;
                }
                else if (mActiveArea.ZoneSetting == Signature.SignatureZoneSetting.Optional)
                {
                    skip = true;
                }
            }
            else
            {
                skip = false;
            }

            SkipToolStripButton.Enabled = skip;

            Log.WriteEntry(3, $"Skip button enabled {skip}");

            Log.WriteEntry(2, "Exit UpdateSkipButton()");
        }
        #endregion Private methods
    }
}
