/*
 * Drives start-up from the splash form's OnShown. StartAsync runs its steps in a fixed order on
 * the UI thread and puts each stage's text in StatusLabel before awaiting it. The steps fill
 * static state held in Program, EsignEnvironment and ServerTools: ClientLicenceStatus, User,
 * AllData and PackageManager. All of that state is set before MainForm is constructed. The licence
 * outcome decides whether the user is fetched and whether diagnostics are sent.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using selbeVio.Common.ClientTools;

namespace selbeVio.eSign
{
    /// <summary>
    /// The application's first window: it checks the client licence with the server, loads the
    /// web data, starts the package upload and then opens the main window. It stays hidden while
    /// the main window runs and closes with it, which ends the application.
    /// </summary>
    public class Splash : Form
    {
        private Label StatusLabel;

        public Splash()
        {
            InitializeComponent();
        }

        public MainForm EsignMainForm { get; private set; }

        /// <summary>
        /// OnShown fires once the form is on screen, so the status texts can be seen. The awaits in
        /// StartAsync resume on the UI thread, which is why StatusLabel can be set directly.
        /// </summary>
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            await StartAsync();
        }

        internal async Task StartAsync()
        {
            Log.WriteEntry(2, "Enter Splash.StartAsync()");

            // disconnectedmode=1 has already marked the client disconnected: the server is not asked.
            if (ServerTools.ServerConnectionStatus != ServerTools.ConnectionMode.DisconnectedFromServer)
            {
                StatusLabel.Text = "Checking the client license...";
                try
                {
                    var licenseStatus = await ServerTools.CheckLicenseAsync();
                    // Diagnostics is stored as Valid combined with the DiagnosticsRequested flag,
                    // so a server asking for diagnostics still counts as a valid licence. Unknown
                    // is stored as ServerUnavailable.
                    if (licenseStatus == EsignEnvironment.LicenseStatus.Diagnostics)
                        Program.ClientLicenceStatus = EsignEnvironment.LicenseStatus.Valid | EsignEnvironment.LicenseStatus.DiagnosticsRequested;
                    else if (licenseStatus == EsignEnvironment.LicenseStatus.Unknown)
                        Program.ClientLicenceStatus = EsignEnvironment.LicenseStatus.ServerUnavailable;
                    else
                        Program.ClientLicenceStatus = licenseStatus;
                }
                catch (LicensingException ex)
                {
                    Program.ClientLicenceStatus = EsignEnvironment.LicenseStatus.Invalid;
                    MessageBox.Show(this, ex.Message + Environment.NewLine + "selbeVio.eSign will run disconnected from the server.",
                        "Client License", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // The connection status is read again here, after the licence check, so the user
                // is fetched only while the client is ConnectedToServer at this point; otherwise
                // EsignEnvironment.User is left as it was.
                if (ServerTools.ServerConnectionStatus == ServerTools.ConnectionMode.ConnectedToServer)
                    EsignEnvironment.User = await ServerTools.GetUserAsync();
            }

            StatusLabel.Text = "Loading the forms data...";
            // A null answer becomes an empty WebDataModel, so AllData is never null after this
            // line.
            ServerTools.AllData = await ServerTools.GetWebData() ?? new WebDataModel();

            StatusLabel.Text = "Starting the package upload...";
            EsignEnvironment.PackageManager = new PackageManager();
            EsignEnvironment.PackageManager.Initialize();

            // This holds after a Diagnostics answer, whose flag was OR-ed into the status above.
            if (EsignEnvironment.ContainsLicenseStatus(Program.ClientLicenceStatus, EsignEnvironment.LicenseStatus.DiagnosticsRequested))
                Log.SendDiagnostics();

            EsignMainForm = new MainForm();
            EsignMainForm.FormClosed += (sender, args) => Close();
            EsignMainForm.Show();
            Hide();
            Log.WriteEntry(2, "Exit Splash.StartAsync()");
        }

        private void InitializeComponent()
        {
            StatusLabel = new Label { Dock = DockStyle.Bottom, Height = 30, TextAlign = ContentAlignment.MiddleCenter, Text = "Starting..." };
            var titleLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 18F), Text = "selbeVio.eSign" };
            ClientSize = new Size(400, 200);
            Controls.Add(titleLabel);
            Controls.Add(StatusLabel);
            FormBorderStyle = FormBorderStyle.None;
            Name = "Splash";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "selbeVio.eSign";
        }
    }
}
