/*
 * Shows a small dialog that follows one package from upload to a remote signing package, then
 * offers a web page to open. Load subscribes to the package manager's OnPackageSent event, and
 * closing the form unsubscribes. A successful send stores the receipt number and ids, then starts
 * CheckStatus on a thread-pool task. CheckStatus polls the server and hands each final state back
 * to the UI thread through BeginInvoke. There UpdateStatusMessage sets the label, the progress
 * bar, the Open button and PackageUrl. The Open button passes PackageUrl to the shell, so a final
 * state must set the URL before the button is enabled.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;
using selbeVio.eSign.PackageUploader;
using selbeVio.Common.ClientTools;
using System.Diagnostics;

namespace selbeVio.eSign
{
    public partial class OLEStatusForm : Form
    {
        #region Constants

        /// <summary>
        /// States the dialog can show; each one maps to one case in UpdateStatusMessage, which sets
        /// the label text and whether the Open button is enabled.
        /// </summary>
        private enum StatusType
        {
            Transferring,
            TransferFailed,
            CreatingOLEPackage,
            WaitingForSigners,
            Error,
            TimeOut
        }

        #endregion

        #region Fields

        /// <summary>
        /// Matches UpdateStatusMessage's signature so CheckStatus can pass it to BeginInvoke, which
        /// needs a concrete delegate type and runs it on the thread that owns the form.
        /// </summary>
        private delegate void UpdateStatusMessageDelegate(StatusType statusType, long? workItemId);
        /// <summary>
        /// Number of status queries in the current polling chain. CheckStatus increments it before
        /// each query and compares it with its retry limit, and each call's finally sets it back to
        /// 0 as the chain unwinds.
        /// </summary>
        private int _checkCount;

        #endregion

        #region Properties

        /// <summary>
        /// Write-only shortcut to the label text; with no getter, the shown text cannot be read
        /// back through it.
        /// </summary>
        private string Status
        {
            set { statusMessageLabel.Text = value; }
        }
        /// <summary>
        /// ReceiptNumber, PackageId and FormSetId are filled from the successful transfer result
        /// and are read later by the status message, the server query and the Error URL.
        /// </summary>
        private string ReceiptNumber { get; set; }
        private long PackageId { get; set; }
        private int FormSetId { get; set; }
        /// <summary>
        /// Target for the Open button; it stays null until WaitingForSigners (with a work item id),
        /// Error or TimeOut sets it.
        /// </summary>
        private string PackageUrl { get; set; }

        #endregion

        #region Constructors

        public OLEStatusForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Form Events

        private void OLEStatusForm_Load(object sender, EventArgs e)
        {
            // The matching removal in FormClosing keeps the manager's event from holding a
            // reference to the form after it closes.
            EsignEnvironment.PackageManager.OnPackageSent += PackageManager_PackageSent;
            UpdateStatusMessage(StatusType.Transferring);
        }

        private void OLEStatusForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            EsignEnvironment.PackageManager.OnPackageSent -= PackageManager_PackageSent;
        }

        #endregion

        #region Package Manager Event Handlers

        /// <summary>
        /// PackageManager raises this after each transfer attempt it can match to a queued package,
        /// whether the attempt succeeded or failed.
        /// </summary>
        private void PackageManager_PackageSent(TransferManager.TransferResult transferResult)
        {
            if (transferResult.Success)
            {
                // Save this for later
                ReceiptNumber = transferResult.ReceiptNumber;
                PackageId = transferResult.PackageId;
                // FormSetId and PackageId must be set before CheckStatus starts, because it
                // queries the server with them.
                FormSetId = transferResult.FormSetId;

                // Update status message
                UpdateStatusMessage(StatusType.CreatingOLEPackage);

                // Fire and forget status checking with Task.Run
                Task.Run(async () => 
                {
                    // Running on the thread pool keeps the 2.5 s delays off the UI thread;
                    // CheckStatus reports its outcome only through BeginInvoke.
                    await CheckStatus();
                });

            }
            else
            {
                // A failed transfer ends the flow here: no polling starts and the Open button
                // stays disabled.
                UpdateStatusMessage(StatusType.TransferFailed);
            }
        }

        #endregion

        #region Check Status

        private void UpdateStatusMessage(StatusType statusType, long? workItemId = null)
        {
            // Every case sets the message. All four final cases stop the progress bar. Error and
            // TimeOut, plus WaitingForSigners when it has a work item id, also set PackageUrl and
            // enable Open.
            switch (statusType)
            {
                case StatusType.Transferring:
                    Status = "Transferring package";
                    openPackageButton.Enabled = false;
                    workingProgressBar.Visible = true;
                    // A nonzero MarqueeAnimationSpeed runs the marquee animation; StopProgress
                    // sets it back to 0.
                    workingProgressBar.MarqueeAnimationSpeed = 30;
                    break;
                case StatusType.CreatingOLEPackage:
                    // ReceiptNumber comes from the transfer result, stored in
                    // PackageManager_PackageSent before this case is chosen.
                    Status = "Creating Remote Signing Package for " + ReceiptNumber;
                    openPackageButton.Enabled = false;
                    break;
                case StatusType.WaitingForSigners:

                    // Show complete status
                    Status = "Creation Successful, Open to View Details";
                    // Without a work item id the message still changes, but Open stays disabled
                    // with no page to point to; CheckStatus only picks this case with an id above
                    // 0. A server value of X/ and id 42 give X/work-item/view/42, since
                    // GetServerUrl has already removed the slash.
                    if (workItemId != null)
                    {
                        // Set URL
                        PackageUrl = string.Format("{0}/work-item/view/{1}", GetServerUrl(), workItemId.Value);

                        // Enable button now
                        openPackageButton.Enabled = true;
                        // Moving focus to Open lets the keyboard act on it straight away.
                        openPackageButton.Focus();
                    }

                    // Stop animation and reset Progress Bar
                    StopProgress();

                    break;
                // Error points to the package page built from FormSetId and PackageId, ignoring
                // the workItemId passed in; for example, FormSetId 3 and PackageId 77 give
                // .../package/view/3/77.
                case StatusType.Error:

                    // Show complete status
                    Status = "An Error Occurred, Open to View Details";

                    // Set URL
                    PackageUrl = string.Format("{0}/package/view/{1}/{2}", GetServerUrl(), FormSetId, PackageId);

                    // Enable button now
                    openPackageButton.Enabled = true;
                    openPackageButton.Focus();

                    // Stop animation and reset Progress Bar
                    StopProgress();

                    break;
                // TimeOut has no package page to name, so it sends the user to the general inbox;
                // CheckStatus also picks this case when the status request throws.
                case StatusType.TimeOut:

                    // Show complete status
                    Status = "Unable to obtain the Package Status in a timely manner. Use the button below to access your inbox.";

                    // Set URL
                    PackageUrl = GetServerUrl() + "/work-item/inbox";

                    // Enable button now
                    openPackageButton.Enabled = true;
                    openPackageButton.Focus();

                    // Stop animation and reset Progress Bar
                    StopProgress();

                    break;
                // The only final state that stops the bar without setting PackageUrl or enabling
                // Open.
                case StatusType.TransferFailed:
                    Status = "Transfer Failed";
                    openPackageButton.Enabled = false;
                    StopProgress();
                    break;
            }
        }

        /// <summary>
        /// Polls the package status until the server reports a work item or an error. Each
        /// non-final answer waits 2.5 s and recurses. _checkCount allows up to 6 queries with 5
        /// waits, about 12.5 s of delay, before the form shows TimeOut, which a failed query also
        /// shows. Returns true only for a final answer.
        /// </summary>
        private async Task<bool> CheckStatus()
        {
            // Initialize
            var result = false;
            // Compared with _checkCount after each non-final answer: counts 1 to 5 wait and retry,
            // and count 6 times out, so one chain makes at most 6 queries.
            var maxRetryAttempts = 5;
            var delayBetweenAttempts = 2500; // 2.5 seconds

            // Increment check
            _checkCount += 1;

            try
            {
                // Get Package Status
                var package = await ServerTools.GetPackageStatusAsync(FormSetId, PackageId);
                // Success needs both the PendingOLE state and a positive work item id; PendingOLE
                // without an id yet counts as non-final and is polled again.
                if (package.status == PackageStatus.PackageStates.PendingOLE && package.workItemId != null && package.workItemId > 0)
                {
                    // Success
                    BeginInvoke(new UpdateStatusMessageDelegate(UpdateStatusMessage), StatusType.WaitingForSigners, package.workItemId);
                    // true tells the caller that a final server state was reached; each recursive
                    // level passes the same value up.
                    result = true;
                }
                else if (package.status == PackageStatus.PackageStates.OLEPackageError || package.status == PackageStatus.PackageStates.WorkflowPackageError)
                {
                    // Failure
                    BeginInvoke(new UpdateStatusMessageDelegate(UpdateStatusMessage), StatusType.Error, package.workItemId);
                    result = true;
                }
                else if (_checkCount <= maxRetryAttempts)
                {
                    // Keep checking
                    await Task.Delay(delayBetweenAttempts);
                    // Each level awaits the next, and no finally has run yet, so _checkCount keeps
                    // growing across the chain instead of resetting.
                    result = await CheckStatus();
                }
                else
                {
                    // Timed out
                    BeginInvoke(new UpdateStatusMessageDelegate(UpdateStatusMessage), StatusType.TimeOut, null);
                }
            }
            catch
            {
                // A failed status request ends the polling as a time-out does, with the inbox to open.
                BeginInvoke(new UpdateStatusMessageDelegate(UpdateStatusMessage), StatusType.TimeOut, null);
            }
            finally
            {
                // Reset
                _checkCount = 0;
            }

            // Return
            return result;
        }

        private string GetServerUrl()
        {
            // Server URL
            var serverUrl = ClientConnectionScope.ServerUrl;
            // Removes one trailing slash so the paths appended in UpdateStatusMessage, which all
            // start with '/', don't produce a double slash; a value ending in two slashes keeps
            // one.
            if (serverUrl.EndsWith("/"))
            {
                serverUrl = serverUrl.Substring(0, serverUrl.Length - 1);
            }

            // Return Server Url
            return serverUrl;
        }

        /// <summary>
        /// Called by every final state in UpdateStatusMessage: stops the marquee, resets the value
        /// and hides the bar.
        /// </summary>
        private void StopProgress()
        {
            // Turn off Progress Bar
            workingProgressBar.MarqueeAnimationSpeed = 0;
            workingProgressBar.Value = 0;
            workingProgressBar.Visible = false;
        }

        #endregion

        #region Button Events

        /// <summary>
        /// UseShellExecute hands PackageUrl to the system's default handler. Because the button's
        /// DialogResult is OK, a form shown with ShowDialog also closes after the click.
        /// </summary>
        private void openPackageButton_Click(object sender, EventArgs e)
        {
            // Open the URL
            Process.Start(new ProcessStartInfo
            {
                FileName = PackageUrl,
                UseShellExecute = true
            });
        }

        #endregion

    }
}
