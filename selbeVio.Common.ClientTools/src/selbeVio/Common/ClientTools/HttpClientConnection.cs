/*
 * Builds an HttpClient whose requests go through a chain of delegating handlers in front of a
 * plain HTTP handler: an authentication handler and, when a logger is given, a logging handler
 * inside it. Before each send the authentication handler attaches cookies from the per-user shared
 * store. On a 401 it logs in, first with saved credentials and then through a login dialog unless
 * that is suppressed, and resends the request. Login responses and successful responses write
 * their Set-Cookie headers back to the store, so other clients of the same user and application
 * context reuse the session. The server address, application context, saved credentials and single
 * sign-on settings are static members of ClientConnectionScope, read at construction and again on
 * every request.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using selbeVio.Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace selbeVio.Common.ClientTools
{
    public class HttpClientConnection
    {
        public HttpClient Client
        {
            get;
            private set;
        }

        /// <summary>
        /// Passing no logger means no logging handler is added, and the login dialog stays allowed.
        /// </summary>
        public HttpClientConnection() : this(null)
        {}

        public HttpClientConnection(LogFile logger, bool suppressLoginForm = false)
        {
            // Cookies are handled by hand through the shared store, so the handler's own cookie
            // container is switched off.
            var HttpClientHandler = new HttpClientHandler
                                    {
                                        UseCookies = false,
                                        Credentials = CredentialCache.DefaultNetworkCredentials,
                                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                                    };

            // LoggingHandler writes to its logger without a null check, so it joins the chain only
            // when a logger exists. Being inner, it also logs the failed login posts that go
            // through base.SendAsync.
            if (logger != null)
            {
                Client = HttpClientFactory.Create(HttpClientHandler, new AuthenticationHandler(suppressLoginForm, logger), new LoggingHandler(logger));
            }
            else
            {
                Client = HttpClientFactory.Create(HttpClientHandler, new AuthenticationHandler(suppressLoginForm));
            }

            // BaseAddress is fixed here, while SendAsync reads ClientConnectionScope.ServerUrl
            // again on each request for cookies and login. A later change to ServerUrl therefore
            // affects login but not the address that relative request URIs resolve against.
            Client.BaseAddress = new Uri(ClientConnectionScope.ServerUrl);

            Client.DefaultRequestHeaders.Accept.Clear();
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            Client.DefaultRequestHeaders.Add("Accept-Encoding","gzip, deflate");

            // This changes the shared default JSON formatter for the whole process, not only for
            // this client.
            JsonMediaTypeFormatter jsonFormatter = HttpClientDefaults.MediaTypeFormatters.OfType<JsonMediaTypeFormatter>().FirstOrDefault();

            // With null values ignored, properties left null are omitted from JSON bodies written
            // by this formatter.
            jsonFormatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
        }
    }

    /// <summary>
    /// Keeps only the logger and the suppress flag. Each request gets a new cookie scope, so no
    /// session state lives in the handler.
    /// </summary>
    internal class AuthenticationHandler : DelegatingHandler
    {
        private LogFile logFile;
        private bool suppressLogin;

        internal AuthenticationHandler(bool suppressLoginForm, LogFile logger = null)
        {
            suppressLogin = suppressLoginForm;
            logFile = logger;
        }

        /// <summary>
        /// Sends the shared cookies. On a 401 it logs in once and resends the same request. Cookies
        /// are stored again only from successful responses.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var baseUri = new Uri(ClientConnectionScope.ServerUrl);
            var cookieRootUri = new Uri(baseUri.GetComponents(UriComponents.SchemeAndServer, UriFormat.UriEscaped));

            // The URL-only constructor is used, so disposing the scope does nothing more; cookies
            // move only through the explicit calls below.
            using (CookieOperationContextScope cookieScope = new CookieOperationContextScope(cookieRootUri, ClientConnectionScope.ApplicationContext, logFile))
            {
                cookieScope.SetRequestCookies(request);

                HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

                // A 401 whose login fails, or that gets no login because it is suppressed, is
                // returned to the caller unchanged.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The login and the resend take no cancellation token, so they can't be
                    // cancelled by the caller.
                    if (await Login(baseUri.ToString(), new CancellationToken(), cookieScope))
                    {
                        // The Cookie header is replaced with the store's contents, which now
                        // include the cookies saved from the login response.
                        cookieScope.SetRequestCookies(request);
                        // The 401 response is disposed before it is replaced by the response to
                        // the resend.
                        response.Dispose();
                        response = await base.SendAsync(request, new CancellationToken()).ConfigureAwait(false);
                    }
                }

                // Cookies set on error responses are not saved.
                if (response.IsSuccessStatusCode)
                {
                    cookieScope.GetResponseCookies(response);
                }

                return response;
            }
        }

        /// <summary>
        /// Returns false without any UI when login is suppressed and no complete saved credentials
        /// exist.
        /// </summary>
        private async Task<bool> Login(string url, CancellationToken cancellationToken, CookieOperationContextScope cookieScope)
        {
            // UserId and Password saved in ClientConnectionScope are tried first. If they fail,
            // the saved password is cleared and the form is shown unless it is suppressed.
            LoginOptionsModel options = new LoginOptionsModel()
            {
                adLogin = false,
                invalidCredentials = false,
                ssoOptions = ClientConnectionScope.SSOSettings ?? new SSOModel()
            };

            // The form is created even when it is never shown, because its Credentials and Options
            // carry the values and error messages into FormsLogin.
            LoginForm loginForm = new LoginForm(options);
            LoginCredentialsModel credentials = loginForm.Credentials;

            bool loggedIn = false;

            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            if (!string.IsNullOrEmpty(ClientConnectionScope.UserId))
            {
                credentials.userId = ClientConnectionScope.UserId;
            }

            if (!string.IsNullOrEmpty(ClientConnectionScope.Password))
            {
                credentials.password = ClientConnectionScope.Password;
            }

            if (!string.IsNullOrEmpty(credentials.userId) && !string.IsNullOrEmpty(credentials.password))
            {
                try
                {
                    loggedIn = await FormsLogin(url, cancellationToken, cookieScope, credentials, loginForm);
                }
                catch (Exception ex)
                {
                    // The message is kept on the form options so that a dialog shown next can
                    // display why the saved credentials failed.
                    loginForm.Options.loginErrorMessage = ex.Message;
                }

                if (!loggedIn)
                {
                    // Clearing the saved password means it is not tried again on a later 401 in
                    // this process.
                    credentials.password = string.Empty;
                    ClientConnectionScope.Password = string.Empty;

                    if (!suppressLogin)
                    {
                        loggedIn = await ShowLoginForm(url, cancellationToken, cookieScope, loginForm);
                    }
                }
            }
            else if (!suppressLogin)
            {
                loggedIn = await ShowLoginForm(url, cancellationToken, cookieScope, loginForm);
            }

            return loggedIn;
        }

        /// <summary>
        /// Loops until a login succeeds. Cancelling the dialog throws
        /// AuthenticationCanceledException.
        /// </summary>
        private async Task<bool> ShowLoginForm(string url, CancellationToken cancellationToken, CookieOperationContextScope cookieScope, LoginForm loginForm)
        {
            bool loggedIn = false;

            // The single sign-on handler runs as an event during the dialog, on the listener's
            // pool thread, and the dialog closes with OK only when that handler succeeded.
            loginForm.OnSSOLogin += (s, e) => { SSOLogin(s, e, url, cancellationToken, cookieScope).GetAwaiter().GetResult(); };

            // A failed attempt sets invalidCredentials and shows the dialog again with the same
            // form and options.
            while ( !loggedIn )
            {
                DialogResult loginFormResult = loginForm.ShowDialog();

                if ( loginFormResult == DialogResult.OK )
                {
                    if ( !loginForm.LoginWithSSO )
                    {
                        try
                        {
                            loggedIn = await FormsLogin(url, cancellationToken, cookieScope, loginForm.Credentials, loginForm);

                            if ( loggedIn )
                            {
                                ClientConnectionScope.UserId = loginForm.Credentials.userId;
                                ClientConnectionScope.Password = loginForm.Credentials.password;

                                // The loop condition is now false, so this ends the loop.
                                continue;
                            }

                            loginForm.Options.invalidCredentials = true;
                        }
                        catch (Exception ex)
                        {
                            loginForm.Options.invalidCredentials = true;
                            loginForm.Options.loginErrorMessage = ex.Message;
                        }
                    }
                    else
                    {
                        // The cookies were already saved by SSOLogin while the dialog was open.
                        loggedIn = true;
                    }
                }
                else
                {
                    // LoginSuppressed is false here because the dialog was shown and cancelled.
                    throw new AuthenticationCanceledException(
                        "Failed to authenticate with server. User canceled the operation.", false);
                }
            }

            return loggedIn;
        }

        private async Task<bool> FormsLogin(string url, CancellationToken cancellationToken, CookieOperationContextScope cookieScope, LoginCredentialsModel credentials, LoginForm loginForm)
        {
            // The anonymous object is serialized as the JSON body with these three property names.
            var body = new
            {
                userName = credentials.userId,
                password = credentials.password,
                returnUrl = string.Empty
            };

            bool loggedIn = false;

            // This goes through base.SendAsync, so a 401 here does not start another login.
            using (HttpRequestMessage credentialLoginMessage = new HttpRequestMessage(HttpMethod.Post, $"{url}api/auth/authenticate"))
            {
                // Note that we don't want the base Handler SendAsync)) to recognize this as a logon attempt.
                string json = JsonConvert.SerializeObject(body, new IsoDateTimeConverter() );
                StringContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                credentialLoginMessage.Content = content;
                // The header carries the application context, the same value that names the shared
                // cookie store.
                credentialLoginMessage.Headers.Add("Selbevio-Client", ClientConnectionScope.ApplicationContext);

                using (HttpResponseMessage response = await base.SendAsync(credentialLoginMessage, cancellationToken))
                {
                    // A non-success status throws here, and ShowLoginForm shows that message on
                    // the form.
                    response.EnsureSuccessStatusCode();

                     AuthenticationResultModel loginResult = await response.Content.ReadAsAsync<AuthenticationResultModel>();

                    // The server can answer 200 with successful false. The form then gets the
                    // server's message, and the dialog loop shows it again.
                    if (loginResult.successful)
                    {
                        loggedIn = true;
                        // Cookies must be saved before returning, because SendAsync resends the
                        // original request with cookies read back from the store.
                        cookieScope.GetResponseCookies(response);
                    }
                    else
                    {
                        loggedIn = false;
                        loginForm.Options.loginErrorMessage = loginResult.errorMessage;
                    }
                }
            }

            return loggedIn;
        }

        /// <summary>
        /// Reports a refused login through the event args; an exception reaches the form as an
        /// error.
        /// </summary>
        private async Task SSOLogin(object sender, LoginForm.SSOLogonEventArgs e, string url, CancellationToken cancellationToken, CookieOperationContextScope cookieScope)
        {
            // The using declarations dispose the request and response when the method ends.
            using var tokenLoginMessage = new HttpRequestMessage(HttpMethod.Post, $"{url}api/auth/token-login");

            // The identity token from the SSO provider is sent as a bearer token.
            tokenLoginMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", e.SSOProviderResult.IdentityToken);
            tokenLoginMessage.Headers.Add("Selbevio-Client", ClientConnectionScope.ApplicationContext);

            using var loginResponse = await base.SendAsync(tokenLoginMessage, cancellationToken);

            if (loginResponse.IsSuccessStatusCode)
            {
                var result = await loginResponse.Content.ReadAsAsync<AuthenticationResultModel>();

                if (result.successful)
                {
                    // On success the event args are left unchanged, which the form takes as a
                    // successful sign-on.
                    cookieScope.GetResponseCookies(loginResponse);
                }
                else if (result.linkSSO)
                {
                    e.AuthenticationIsError = true;
                    e.AuthenticationErrorMessage =
                        "LinkedUser: Provider account is not linked to an Identiti user. Link your account by logging-in to the web page";
                }
                else
                {
                    e.AuthenticationIsError = true;
                    e.AuthenticationErrorMessage = "Account is locked or inactive";
                }
            }
            else
            {
                // The reason phrase is the error text for every failure status except 400, which
                // is replaced from the response body below.
                string errorMessage = loginResponse.ReasonPhrase;

                if (loginResponse.StatusCode == HttpStatusCode.BadRequest)
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    BadRequestResponse badRequest = await loginResponse.Content.ReadAsAsync<BadRequestResponse>().ConfigureAwait(false);
#pragma warning restore CS0618 // Type or member is obsolete

                    // Only the first model state entry is shown as the error.
                    errorMessage = badRequest.ModelState.Select(kvp => $"{kvp.Key}: {string.Join(". ", kvp.Value)} ").FirstOrDefault();
                }

                e.AuthenticationIsError = true;
                e.AuthenticationErrorMessage = errorMessage;
            }
        }
    }

    /// <summary>
    /// Writes at level 1 only for non-success statuses. An exception thrown by the inner send
    /// passes through without being logged.
    /// </summary>
    internal class LoggingHandler : DelegatingHandler
    {
        private LogFile Logger { get; set; }

        public LoggingHandler(LogFile logger)
        {
            Logger = logger;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                Logger.Write(1, $"HTTP Request Failed: Uri: {request.RequestUri}, Status: {response.StatusCode}, Reason: {response.ReasonPhrase}");
            }

            return response;
        }
    }

    /// <summary>
    /// LoginSuppressed tells a cancelled login apart from a login that was never shown. The dialog
    /// path sets it to false.
    /// </summary>
    public class AuthenticationCanceledException : Exception
    {
        public bool LoginSuppressed
        {
            get;
            set;
        }

        public AuthenticationCanceledException(string message, bool loginSuppressed) : base(message)
        {
            LoginSuppressed = loginSuppressed;
        }
    }
}
