/*
 * Starts the client against the test server, answers its login form from the test thread, then
 * checks the requests in the server log. SignIn fills and submits the form on its UI thread and
 * returns it so a caller can inspect it afterwards. AssertServerLog matches the log against a
 * pattern in which (.|\n)* lets the expected requests sit on different lines with others between
 * them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Windows.Forms;
using System.Threading.Tasks;
using selbeVio.Common.ClientTools;
using selbeVio.eSign;
using Xunit;

namespace selbeVio.Tests.Client
{
    /// <summary>
    /// The client's first request, the licence check, meets the server's 401: the client signs in
    /// through the login form and repeats the request.
    /// </summary>
    public class SignInTests
    {
        private static LoginForm SignIn(string userId, string password, bool rememberMe = false)
        {
            LoginForm form = ClientSession.WaitForForm<LoginForm>();
            ClientSession.OnUi(form, () =>
            {
                form.UserIdTextBox.Text = userId;
                form.PasswordTextBox.Text = password;
                // Remember me is set on every call, false unless asked, so stored credentials are
                // written only by the test that wants them.
                form.SaveCredentialsCheckBox.Checked = rememberMe;
                form.OK_Button.PerformClick();
            });
            return form;
        }

        [Fact]
        public void AWrongPasswordShowsTheServersMessageAndTheRightOneSignsInAndRepeatsTheRequest()
        {
            using (var session = new ClientSession())
            {
                session.Start($"?serverurl={session.ServerUrl}");

                LoginForm form = SignIn("demo", "wrong");
                // Waits until the form is back, flagged as failed, before reading the server's
                // message from its options.
                ClientSession.WaitFor(() => form.Options.invalidCredentials && form.Visible);
                Assert.Equal("The user name or password is incorrect.", form.Options.loginErrorMessage);
                SignIn("demo", "demo");

                Assert.Equal("Client License", ClientSession.AnswerMessageBox());
                session.Close();
                // Both authenticate calls answer 200, the wrong password included; the refusal
                // reaches the form as loginErrorMessage. Only the licence request is sent twice.
                session.AssertServerLog("POST /api/client/license-client -> 401(.|\n)*POST /api/auth/authenticate -> 200(.|\n)*POST /api/auth/authenticate -> 200(.|\n)*POST /api/client/license-client -> 200");
            }
        }

        [Fact]
        public void CancelEndsTheRequestAndTheClientRunsDisconnected()
        {
            using (var session = new ClientSession())
            {
                session.Start($"?serverurl={session.ServerUrl}");

                LoginForm form = ClientSession.WaitForForm<LoginForm>();
                ClientSession.OnUi(form, form.Cancel_Button.PerformClick);

                MainForm main = ClientSession.WaitForForm<MainForm>();
                // After Cancel no sign-in request is made, and the licence status becomes
                // ServerUnavailable, which the status bar shows as Disconnected.
                Assert.Equal(EsignEnvironment.LicenseStatus.ServerUnavailable, Program.ClientLicenceStatus);
                Assert.Equal("Disconnected", main.ConnectionStatusLabel.Text);
                session.Close();
                Assert.DoesNotContain("/api/auth/authenticate", session.ServerLog);
            }
        }

        [Fact]
        public void SavedCredentialsTheServerFailsToCheckBringTheLoginForm()
        {
            using (var session = new ClientSession())
            {
                // An empty users.json in the session's data folder leaves the credentials from the
                // start query unchecked. The client then asks through the login form, with the
                // password box left empty.
                File.WriteAllText(Path.Combine(session.Data, "users.json"), "");
                session.Start($"?serverurl={session.ServerUrl}&userid=demo&password=demo");

                LoginForm form = ClientSession.WaitForForm<LoginForm>();
                Assert.Equal("", form.PasswordTextBox.Text);
                ClientSession.OnUi(form, form.Cancel_Button.PerformClick);
                session.Close();
            }
        }

        [Fact]
        public async Task RememberMeKeepsTheCredentialsForTheNextSignIn()
        {
            using (var session = new ClientSession())
            {
                session.Start($"?serverurl={session.ServerUrl}");
                SignIn("demo", "demo", rememberMe: true);
                // Answers the Client License message that follows a successful sign-in.
                ClientSession.AnswerMessageBox();
                session.Close();

                // A fresh LoginForm, built on the UI thread after the client has closed, reads the
                // stored credentials back.
                var next = await session.RunOnUiThread(() => Task.FromResult(new LoginForm(new LoginOptionsModel()).Credentials));

                Assert.Equal("demo", next.userId);
                Assert.Equal("demo", next.password);
                // Removes the stored credentials so later tests do not find them.
                CredentialManager.Delete();
            }
        }

        [Fact]
        public async Task TheSsoButtonSignsInThroughTheOpenIdProviderAndTheTokenLogin()
        {
            using (var session = new ClientSession())
            {
                // Set before Start so the login form offers the SSO button. The authority is the
                // test server, and the redirect URI points at a free loopback port.
                ClientConnectionScope.SSOSettings = new selbeVio.Common.Models.SSOModel
                {
                    enabled = true,
                    mixedAuthentication = true,
                    provider = "the stand-in",
                    authority = session.ServerUrl,
                    clientId = "esign-client",
                    redirectUri = $"http://127.0.0.1:{ClientSession.FreePort()}/"
                };
                session.Start($"?serverurl={session.ServerUrl}");

                LoginForm form = ClientSession.WaitForForm<LoginForm>();
                // SSOLoginButton and _authorizeState are private, so both are reached by
                // reflection.
                ClientSession.OnUi(form, ((Button)typeof(LoginForm).GetField("SSOLoginButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick);
                // No browser here: a plain HTTP client opens the provider's sign-in page.
                FieldInfo authorizeState = typeof(LoginForm).GetField("_authorizeState", BindingFlags.Instance | BindingFlags.NonPublic);
                // _authorizeState is set once the login has prepared its start URL.
                ClientSession.WaitFor(() => authorizeState.GetValue(form) != null);
                using (var browser = new HttpClient())
                    await browser.GetStringAsync(((IdentityModel.OidcClient.AuthorizeState)authorizeState.GetValue(form)).StartUrl);

                Assert.Equal("Client License", ClientSession.AnswerMessageBox());
                session.Close();
                // Expected order: the licence 401, the token request to the provider, the client's
                // token login, then the repeated licence request.
                session.AssertServerLog("POST /api/client/license-client -> 401(.|\n)*POST /connect/token -> 200(.|\n)*POST /api/auth/token-login -> 200(.|\n)*POST /api/client/license-client -> 200");
            }
        }
    }
}
