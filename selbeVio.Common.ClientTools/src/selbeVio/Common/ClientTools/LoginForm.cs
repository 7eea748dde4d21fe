/*
 * Runs a modal login dialog that either takes a user ID and password or runs an OpenID Connect
 * sign-in in an external browser. Load uses Options to choose which panels show, and Shown starts
 * SSO at once when SSO is the only method. The SSO path prepares an authorize request, listens on
 * the redirect URI with HttpListener, opens the sign-in URL and, when the redirect arrives,
 * exchanges the response and raises OnSSOLogin so the consumer can authenticate with its server.
 * The outcome comes back through SSOLoginComplete, which moves to the UI thread before closing or
 * showing an error. Stored credentials are read at construction and saved or deleted on close,
 * depending on the checkbox.
 */
using System;
using System.Net;
using System.Text;
using IdentityModel.OidcClient;
using System.Windows.Forms;
using System.Diagnostics;
using IdentityModel.Client;
using System.Reflection;
using System.IO;
using CredentialManagement;
using selbeVio.Common.Models;
using System.Linq;

namespace selbeVio.Common.ClientTools
{
    public partial class LoginForm : Form
    {

        /// <summary>
        /// These delegates let CloseForm, SetSSOError and StopProgress call themselves again
        /// through Invoke when they are reached from the listener thread, because WinForms controls
        /// may only be touched on the thread that created them.
        /// </summary>
        private delegate void CloseCallback();
        private delegate void SetTextCallback(Label label, String text);
        private delegate void StopProgressCallback();

        /// <summary>
        /// A new client is created on each LoginSSO run, and ListenerCallback uses that same
        /// instance to process the redirect.
        /// </summary>
        private OidcClient _oidcClient;
        /// <summary>
        /// Holds the state from PrepareLoginAsync that ProcessResponseAsync needs in order to match
        /// the redirect to this login attempt, so it must be set before the browser opens.
        /// </summary>
        private AuthorizeState _authorizeState;

        /// <summary>
        /// Set to true once an SSO attempt starts and reset to false when OK submits a password, so
        /// the caller can tell which path produced the result.
        /// </summary>
        public bool LoginWithSSO { get; private set; }
        public LoginOptionsModel Options { get; set; }
        public LoginCredentialsModel Credentials { get; set; }
        public LogFile Log { get; set; }

        /// <summary>
        /// Credentials are loaded here, before any caller can assign Log, so the WriteToLog calls
        /// inside LoadRememberMeCredentials find Log null and write nothing.
        /// </summary>
        public LoginForm(LoginOptionsModel options)
        {
            InitializeComponent();
            Options = options;
            Credentials = LoadRememberMeCredentials();
        }

        private void LoginForm_Load(object sender, EventArgs e)
        {
            // Lets the caller reopen the dialog with its own error text already showing.
            InvalidCredentialsLabel.Visible = Options.invalidCredentials;
            InvalidCredentialsLabel.Text = Options.loginErrorMessage;
            // Options.ssoOptions must be set even when SSO is disabled, because its provider name
            // is read here unconditionally.
            SSOLoginButton.Text = "Logon with " + Options.ssoOptions.provider;
            SSOProgressLabel.Text = "Waiting for " + Options.ssoOptions.provider + "...";
            SSOButtonPanel.Visible = Options.ssoOptions.enabled;
            CredentialsPanel.Visible = !Options.ssoOptions.enabled || Options.ssoOptions.mixedAuthentication;
            // There are three modes: SSO with mixed authentication shows both the SSO button and
            // the password fields; SSO alone hides the fields and sets LoginWithSSO so Shown
            // starts sign-in at once; without SSO only the fields remain.
            if (Options.ssoOptions.enabled && Options.ssoOptions.mixedAuthentication)
            {
                SSOProgressPanel.Visible = false;
            }
            else if (Options.ssoOptions.enabled && !Options.ssoOptions.mixedAuthentication)
            {
                SSOProgressPanel.Visible = true;
                LoginWithSSO = true;
            }
            else
            {
                SSOLoginButton.Visible = false;
                SSOProgressPanel.Visible = false;
            }
            // Fills in any remembered credentials, and null values from a failed load appear as
            // empty boxes.
            UserIdTextBox.Text = Credentials.userId;
            PasswordTextBox.Text = Credentials.password;
        }

        

        private void LoginForm_Shown(object sender, EventArgs e)
        {
            if (UserIdTextBox.Text.Length == 0)
            {
                UserIdTextBox.Focus();
            }
            else
            {
                PasswordTextBox.Focus();
            }
            // Starting SSO here rather than in Load means the dialog is already on screen when the
            // browser opens.
            if (LoginWithSSO)
            {
                StartSSOLogin();
            }
        }

        private void LoginForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, whether by OK, Cancel or SSO, so the checkbox alone decides
            // whether the stored credential is written or deleted. Credentials holds typed text
            // only after OK; otherwise it still holds the values loaded at construction.
            SaveRememberMeCredentials();
        }

        private void OK_Button_Click(object sender, EventArgs e)
        {

            // Both fields must contain non-whitespace text; otherwise the dialog stays open and
            // reuses the error label.
            if (!String.IsNullOrWhiteSpace(UserIdTextBox.Text) && !String.IsNullOrWhiteSpace(PasswordTextBox.Text))
            {
                LoginWithSSO = false;
                UpdateLoginModel();
                // Setting DialogResult closes the modal form, and FormClosing then saves the
                // credentials that were just copied.
                DialogResult = DialogResult.OK;
            }
            else
            {
                InvalidCredentialsLabel.Visible = true;
                InvalidCredentialsLabel.Text = "User ID and Password are required";
            }
        }

        private void Cancel_Button_Click(object sender, EventArgs e)
        {
            // The designer already gives Cancel_Button DialogResult.Cancel, so this sets the same
            // result.
            DialogResult = DialogResult.Cancel;
        }

        private void SSOLoginButton_Click(object sender, EventArgs e)
        {
            // Start SSO login.
            LoginWithSSO = true;
            StartSSOLogin();
        }

        private void StartSSOLogin()
        {
            // The designer makes the form TopMost; lowering it lets the browser window come to the
            // front, and StopProgress restores it.
            TopMost = false;
            SSOLoginButton.Enabled = false;
            CredentialsPanel.Visible = false;
            SSOProgressPanel.Visible = true;
            OK_Button.Visible = false;

            // Start SSO Authentication with the OIDC Client.
            LoginSSO();
        }

        /// <summary>
        /// Called either from the listener thread or, when setup fails, from LoginSSO, so each UI
        /// change goes through a helper that moves to the UI thread.
        /// </summary>
        private void SSOLoginComplete(Object sender, SSOLoginArgs e)
        {
            if (e.IsError)
            {
                // Set error message if shown.
                SetSSOError(SSOErrorLabel, e.ErrorMessage);
                // The progress label is reused to show that the attempt has ended.
                SetSSOError(SSOProgressLabel, "Complete");
                StopProgress();
            }
            else
            {
                CloseForm();
            }
        }

        private void CloseForm()
        {
            // Off the UI thread, Invoke runs this method again on the UI thread and blocks until
            // it finishes.
            if (this.InvokeRequired)
            {
                CloseCallback d = new CloseCallback(CloseForm);
                Invoke(d);
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void SetSSOError(Label label, String text)
        {
            if (label.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetSSOError);
                Invoke(d, new object[] { label, text });
            }
            else
            {
                label.Text = text;
                label.Visible = true;
            }
        }

        private void StopProgress()
        {
            if (SSOProgressBar.InvokeRequired)
            {
                StopProgressCallback d = new StopProgressCallback(StopProgress);
                Invoke(d);
            }
            else
            {
                TopMost = true;
                SSOProgressBar.Style = ProgressBarStyle.Continuous;
                SSOLoginButton.Enabled = true;
                // After a failed SSO attempt, the password fields and OK return only under mixed
                // authentication; in SSO-only mode the re-enabled SSO button is the only way to
                // retry.
                CredentialsPanel.Visible = OK_Button.Visible = Options.ssoOptions.mixedAuthentication;
            }
        }

        private void UpdateLoginModel()
        {
            // Credentials is what the caller reads after OK and what FormClosing saves.
            Credentials.userId = UserIdTextBox.Text;
            Credentials.password = PasswordTextBox.Text;
        }

        private void WriteToLog(int level, String data)
        {
            // Logging does nothing while Log is unset.
            if (Log != null)
            {
                Log.Write(level, data);
            }
        }

        /// <summary>
        /// Passed to OnSSOLogin handlers: SSOProviderResult carries the OIDC result in, and the
        /// handler writes back AuthenticationIsError and AuthenticationErrorMessage, which decide
        /// whether the form closes.
        /// </summary>
        public class SSOLogonEventArgs
        {
            public LoginResult SSOProviderResult { get; set; }
            public bool AuthenticationIsError { get; set; }
            public String AuthenticationErrorMessage { get; set; }
        }


        // Dispatch an event to the library's consumer
        public event EventHandler<SSOLogonEventArgs> OnSSOLogin;



        /// <summary>
        /// Because this is async void, nothing awaits it, so every setup failure is caught here and
        /// reported through SSOLoginComplete rather than escaping.
        /// </summary>
        private async void LoginSSO()
        {
            try
            {
                // Initialize the OIDC client.
                var policy = new Policy();
                policy.Discovery = new DiscoveryPolicy();
                policy.Discovery.ValidateIssuerName = false;
                policy.Discovery.ValidateEndpoints = false;
                policy.RequireAccessTokenHash = false;
                var options = new OidcClientOptions()
                {
                    Authority = Options.ssoOptions.authority,
                    ClientId = Options.ssoOptions.clientId,
                    RedirectUri = Options.ssoOptions.redirectUri,
                    Scope = "openid profile email",
                    Policy = policy,
                };


                // instantiate and store the client as a private variable in the form.
                _oidcClient = new OidcClient(options);

                //
                // Setup a listener to capture the Authorization Code redirect.
                //
                var listener = new HttpListener();


                // Prepare a new login. The login outputs a URL that must be opened in the browser for the user to sign in.
                _authorizeState = await _oidcClient.PrepareLoginAsync();


                // Setup the listener.
                listener.Prefixes.Add(Options.ssoOptions.redirectUri);
                // The listener must be running before the browser opens, so that the redirect
                // cannot arrive with nothing listening; HttpListener also requires the redirect
                // URI prefix to end with a slash.
                listener.Start();
                // Only one BeginGetContext call is made, so exactly one request is handled, and
                // ListenerCallback then closes the listener.
                listener.BeginGetContext(ListenerCallback, listener);

                // Hands the authorize URL to Process.Start; the browser returns by redirecting to
                // the listener.
                Process.Start(_authorizeState.StartUrl);

            }
            catch (Exception ex)
            {
                SSOLoginArgs args = new SSOLoginArgs();
                args.IsError = true;
                args.ErrorMessage = ex.Message;
                SSOLoginComplete(this, args);
            }
        }


        private async void ListenerCallback(IAsyncResult result)
        {
            // Runs on a thread-pool thread when the first request reaches the redirect URI.
            var listener = (HttpListener)result.AsyncState;
            var loginResult = new SSOLoginArgs();
            try
            {
                //Call EndGetContext to complete the asynchronous operation.
                HttpListenerContext context = listener.EndGetContext(result);

                // Get the token parameters from the Callback URL returned from the IdentityProvider.
                var body = context.Request.Url.Query;

                // Show a holding page while SSO authorization is completed
                var redirectUrl = ClientConnectionScope.ServerUrl;
                // A ServerUrl ending in "app" or in "app/" becomes "app/sso-confirmation" either
                // way.
                if (!redirectUrl.EndsWith("/"))
                {
                    redirectUrl += "/";
                }
                redirectUrl += "sso-confirmation";

                // The browser receives a page that forwards it to the server's confirmation page,
                // and this is sent before the token exchange so the browser is not left waiting.
                var responseString = "<HTML><BODY onload=\"window.location.href='" + redirectUrl + "';\"></BODY></HTML>";
                context.Response.ContentEncoding = Encoding.UTF8;
                var buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
                context.Response.Close(buffer, true);

                // Read the tokens from the Redirect URL and instantiate a new LoginResult object.
                var providerResult = await _oidcClient.ProcessResponseAsync(body, _authorizeState);
                // The provider result is copied first, and on success the OnSSOLogin handler's
                // verdict replaces it.
                loginResult.IsError = providerResult.IsError;
                loginResult.ErrorMessage = providerResult.Error;

                if (!providerResult.IsError)
                {
                    // Notify the consumer that Open ID Connect (SSO) authentication with the Login Source Provider is complete and we are ready
                    // to start the server connection and authentication with the API Server
                    SSOLogonEventArgs args = new SSOLogonEventArgs();
                    args.SSOProviderResult = providerResult;
                    // With no handler attached, args keeps IsError false and a null message, so
                    // the login counts as successful and the form closes.
                    OnSSOLogin?.Invoke(this, args);
                    loginResult.IsError = args.AuthenticationIsError;
                    loginResult.ErrorMessage = args.AuthenticationErrorMessage;
                }
                else
                {
                    loginResult.IsError = true;
                    // The message includes the whole query string the provider sent back.
                    loginResult.ErrorMessage = "OpenID Connect Error Response: " + body;
                    // Returning inside try still runs the finally block, so the listener is closed
                    // and the error is reported.
                    return;
                }
            }
            catch (Exception e)
            {
                loginResult.IsError = true;
                loginResult.ErrorMessage = e.Message;
            }
            finally
            {
                // Runs for every handled request, so the redirect URI is released and
                // SSOLoginComplete is called exactly once, whether the exchange worked or not.
                listener.Close();
                SSOLoginComplete(this, loginResult);
            }
        }


        public LoginCredentialsModel LoadRememberMeCredentials()
        {
            // Each call first removes the file-based caches before reading the stored credential.
            WriteToLog(2, "LoadRememberMeCredentials() called");

            // Clean up old cached credentials
            DeleteOldCachedCredentials();

            //
            // Read saved credential values from the CredentialManager.
            //
            LoginCredentialsModel credentials = new LoginCredentialsModel();
            // Any failure while loading is logged and leaves both fields null.
            try
            {
                var cm = new CredentialManager();
                SelbevioCredential cred = cm.Load();
                credentials.userId = cred.UserID;
                credentials.password = cred.Secured.Password;
            }
            catch (Exception ex)
            {
                WriteToLog(1, "Exception loading remember me settings: " + ex.ToString());
            }
            WriteToLog(3, "Credentials loaded from persisted settings -");
            // Only the user ID is logged; the password is not written.
            WriteToLog(3, "UserId = " + credentials.userId);

            return credentials;
        }

        private void SaveRememberMeCredentials()
        {
            WriteToLog(2, "SaveRememberMeCredentials() called");
            try
            {
                var cm = new CredentialManager();
                // The box is not set from the loaded credential, so it must be ticked again on
                // each login for a credential to stay stored.
                if (SaveCredentialsCheckBox.Checked == true)
                {
                    SelbevioCredential cred = new SelbevioCredential(Credentials.userId, Credentials.password, ClientConnectionScope.ApplicationContext);
                    cm.Save(cred);
                }
                else
                {
                    selbeVio.Common.ClientTools.CredentialManager.Delete();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, so a storage failure does not stop the
                // form from closing.
                WriteToLog(1, "Exception saving settings in SaveRememberMeCredentials(): " + ex.ToString());
            }
        }

        private void DeleteOldCachedCredentials()
        {
            String cachedFileUnderPath = "selbeVio.Net\\" + Assembly.GetEntryAssembly().GetName().Name + "\\user.config";
            String localApplicationLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), cachedFileUnderPath);
            String applicationLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), cachedFileUnderPath);

            // File.Delete ignores a missing file but throws for a missing folder or a locked file;
            // the empty catches ignore these so loading continues.
            try
            {
                File.Delete(localApplicationLocation);
            }
            catch
            {
            }

            try
            {
                File.Delete(applicationLocation);
            }
            catch
            {
            }
        }
    }
}
