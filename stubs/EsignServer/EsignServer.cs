// Stand-in for the eSign server that the eSign client (selbeVio.eSign) and the client tools (selbeVio.Common.ClientTools) talk to,
// with a minimal OpenID provider for the client's SSO button. It listens on 127.0.0.1 only and
// keeps everything in its data folder: form-set groups, form sets, forms and the client's web data
// are read from JSON files there, saved packages and diagnostics zips are written there, and
// users.json holds the users who may sign in. /api/client/license-client always refuses.
// Usage: EsignServer.exe <port> <data folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EsignServer
{
    public static class Program
    {
        const string SessionCookie = "EsignSession";
        static string Data, BaseUrl;
        static readonly Dictionary<string, JObject> Sessions = new Dictionary<string, JObject>();
        static readonly Dictionary<string, JObject> Codes = new Dictionary<string, JObject>();
        static readonly RSACryptoServiceProvider Key = new RSACryptoServiceProvider(2048);

        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port) || !Directory.Exists(args[1]))
            {
                Console.Error.WriteLine("Usage: EsignServer.exe <port> <data folder>");
                return 2;
            }
            Data = Path.GetFullPath(args[1]);
            BaseUrl = $"http://127.0.0.1:{port}";
            var listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Console.WriteLine($"eSign server stand-in on {BaseUrl}/, data in {Data}");
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context);
                    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {context.Response.StatusCode}");
                }
                catch (Exception ex)
                {
                    // A request HttpListener has already answered itself (411) can't be answered again.
                    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {ex.Message}");
                    try { Answer(context, 500, new JObject { ["Message"] = ex.Message }); } catch (ObjectDisposedException) { }
                }
            }
        }

        static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant(), verb = request.HttpMethod;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string[] part = path.Split('/');

            // The OpenID provider and the sign-in calls need no session.
            if (verb == "GET" && path == "/.well-known/openid-configuration") { Answer(context, 200, Discovery()); return; }
            if (verb == "GET" && path == "/.well-known/jwks") { Answer(context, 200, Jwks()); return; }
            if (verb == "GET" && path == "/connect/authorize") { Authorize(context); return; }
            if (verb == "POST" && path == "/connect/token") { Token(context, body); return; }
            if (verb == "GET" && path == "/connect/userinfo") { UserInfo(context); return; }
            if (verb == "GET" && path == "/sso-confirmation") { AnswerText(context, 200, "text/html", "<html><body>Signed in. This window can be closed.</body></html>"); return; }
            if (verb == "POST" && path == "/api/auth/authenticate") { Authenticate(context, JObject.Parse(body)); return; }
            if (verb == "POST" && path == "/api/auth/token-login") { TokenLogin(context); return; }
            if (!path.StartsWith("/api/")) { Answer(context, 404, new JObject { ["Message"] = "Not found" }); return; }

            string session = SessionOf(request);
            if (session == null) { Answer(context, 401, new JObject { ["Message"] = "Authorization has been denied for this request." }); return; }
            JObject user = Sessions[session];

            if (verb == "POST" && path == "/api/client/license-client")
            {
                // The licence check stays in force: no request, setting or file gets a client id.
                Answer(context, 200, new JObject { ["clientId"] = 0, ["diagnosticsRequest"] = false, ["ssoSettings"] = SsoSettings() });
            }
            else if (verb == "POST" && path == "/api/client/store-diagnostics") StoreDiagnostics(context, JObject.Parse(body));
            else if (verb == "GET" && path == "/api/system/currentuser") Answer(context, 200, Public(user));
            else if (verb == "POST" && path == "/api/system/logout")
            {
                Sessions.Remove(session);
                context.Response.AppendHeader("Set-Cookie", $"{SessionCookie}=; path=/; expires={DateTime.UtcNow.AddDays(-1):R}");
                Answer(context, 200, true);
            }
            else if (verb == "GET" && path == "/api/formset-groups") AnswerFile(context, "formset-groups.json");
            else if (verb == "GET" && part.Length == 4 && part[2] == "formset") AnswerFile(context, Path.Combine("formsets", part[3] + ".json"));
            else if (verb == "POST" && part.Length == 4 && part[2] == "formset-forms") Forms(context, part[3], JArray.Parse(body));
            else if (verb == "GET" && path == "/api/client/get-alldata-esign") AnswerFile(context, "alldata.json");
            else if (verb == "POST" && path == "/api/package/save-package") SavePackage(context, JObject.Parse(body));
            else if (verb == "GET" && part.Length == 6 && (part[3] == "get-status" || part[3] == "get-on-hold")) PackageStatus(context, part[3], part[4], part[5]);
            else Answer(context, 404, new JObject { ["Message"] = "Not found" });
        }

        // ---- sign-in -------------------------------------------------------------------------

        static JArray Users() => JArray.Parse(File.ReadAllText(Path.Combine(Data, "users.json")));

        static string SessionOf(HttpListenerRequest request)
        {
            foreach (string cookie in (request.Headers["Cookie"] ?? "").Split(';'))
            {
                string[] pair = cookie.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0] == SessionCookie && Sessions.ContainsKey(pair[1])) return pair[1];
            }
            return null;
        }

        static void SignIn(HttpListenerContext context, JObject user)
        {
            string session = Guid.NewGuid().ToString("N");
            Sessions[session] = user;
            context.Response.AppendHeader("Set-Cookie", $"{SessionCookie}={session}; path=/; expires={DateTime.UtcNow.AddHours(8):R}; HttpOnly");
            Answer(context, 200, new JObject { ["successful"] = true, ["userId"] = user["id"], ["forceChangePassword"] = false, ["linkSSO"] = false, ["useRedirectUrl"] = false });
        }

        static void Authenticate(HttpListenerContext context, JObject body)
        {
            var user = Users().OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["userName"], (string)body["userName"], StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user["password"] != (string)body["password"])
                Answer(context, 200, new JObject { ["successful"] = false, ["errorMessage"] = "The user name or password is incorrect." });
            else if (!(bool)user["isActive"])
                Answer(context, 200, new JObject { ["successful"] = false, ["errorMessage"] = "Account is locked or inactive" });
            else
                SignIn(context, user);
        }

        static void TokenLogin(HttpListenerContext context)
        {
            string header = context.Request.Headers["Authorization"] ?? "";
            JObject claims = header.StartsWith("Bearer ") ? ReadToken(header.Substring(7)) : null;
            if (claims == null)
            {
                Answer(context, 400, new JObject { ["Message"] = "The request is invalid.", ["ModelState"] = new JObject { ["token"] = new JArray("The identity token is missing, invalid or expired.") } });
                return;
            }
            var user = Users().OfType<JObject>().FirstOrDefault(u => (string)u["ssoSubject"] == (string)claims["sub"]);
            if (user == null)
                Answer(context, 200, new JObject { ["successful"] = false, ["linkSSO"] = true });
            else if (!(bool)user["isActive"])
                Answer(context, 200, new JObject { ["successful"] = false, ["linkSSO"] = false });
            else
                SignIn(context, user);
        }

        static JObject Public(JObject user)
        {
            var copy = (JObject)user.DeepClone();
            copy.Remove("password");
            copy.Remove("ssoSubject");
            return copy;
        }

        // ---- OpenID provider -----------------------------------------------------------------

        static JObject SsoSettings()
        {
            var sso = JObject.Parse(File.ReadAllText(Path.Combine(Data, "sso.json")));
            if (string.IsNullOrEmpty((string)sso["authority"])) sso["authority"] = BaseUrl;
            return sso;
        }

        static JObject Discovery() => new JObject
        {
            ["issuer"] = BaseUrl,
            ["authorization_endpoint"] = BaseUrl + "/connect/authorize",
            ["token_endpoint"] = BaseUrl + "/connect/token",
            ["userinfo_endpoint"] = BaseUrl + "/connect/userinfo",
            ["jwks_uri"] = BaseUrl + "/.well-known/jwks",
            ["response_types_supported"] = new JArray("code"),
            ["subject_types_supported"] = new JArray("public"),
            ["id_token_signing_alg_values_supported"] = new JArray("RS256"),
            ["scopes_supported"] = new JArray("openid", "profile", "email"),
            ["code_challenge_methods_supported"] = new JArray("S256"),
            ["grant_types_supported"] = new JArray("authorization_code"),
        };

        static JObject Jwks()
        {
            var key = Key.ExportParameters(false);
            return new JObject { ["keys"] = new JArray(new JObject { ["kty"] = "RSA", ["use"] = "sig", ["alg"] = "RS256", ["kid"] = "stand-in", ["n"] = B64(key.Modulus), ["e"] = B64(key.Exponent) }) };
        }

        /// <summary>
        /// Signs in at once, with no login page, as the first user of users.json that has an
        /// ssoSubject, and sends the browser back to the client with a code.
        /// </summary>
        static void Authorize(HttpListenerContext context)
        {
            var q = context.Request.QueryString;
            string redirect = q["redirect_uri"] ?? "";
            // The scope parameter is never read, so a code is issued even when the scope lacks
            // openid, though OpenID Connect authentication requests must include the openid scope.
            if (q["client_id"] != (string)SsoSettings()["clientId"] || q["response_type"] != "code" || q["code_challenge_method"] != "S256" || string.IsNullOrEmpty(q["code_challenge"])
                || !(redirect.StartsWith("http://127.0.0.1:") || redirect.StartsWith("http://localhost:")))
            {
                AnswerText(context, 400, "text/plain", "invalid_request");
                return;
            }
            var user = Users().OfType<JObject>().FirstOrDefault(u => !string.IsNullOrEmpty((string)u["ssoSubject"]));
            string query = "error=access_denied";
            if (user != null)
            {
                string code = Guid.NewGuid().ToString("N");
                Codes[code] = new JObject { ["client_id"] = q["client_id"], ["redirect_uri"] = redirect, ["challenge"] = q["code_challenge"], ["nonce"] = q["nonce"], ["user"] = user };
                query = "code=" + code;
            }
            context.Response.Redirect(redirect + (redirect.Contains("?") ? "&" : "?") + query + "&state=" + Uri.EscapeDataString(q["state"] ?? ""));
            context.Response.Close();
        }

        static void Token(HttpListenerContext context, string body)
        {
            var form = System.Web.HttpUtility.ParseQueryString(body);
            string code = form["code"] ?? "";
            JObject grant = Codes.ContainsKey(code) ? Codes[code] : null;
            Codes.Remove(code);
            string verifier = form["code_verifier"] ?? "";
            if (form["grant_type"] != "authorization_code" || grant == null || form["client_id"] != (string)grant["client_id"] || form["redirect_uri"] != (string)grant["redirect_uri"]
                || B64(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(verifier))) != (string)grant["challenge"])
            {
                Answer(context, 400, new JObject { ["error"] = "invalid_grant" });
                return;
            }
            var user = (JObject)grant["user"];
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new JObject
            {
                ["iss"] = BaseUrl, ["sub"] = user["ssoSubject"], ["aud"] = grant["client_id"], ["iat"] = now, ["nbf"] = now, ["exp"] = now + 3600,
                ["name"] = user["userName"], ["given_name"] = user["firstName"], ["family_name"] = user["lastName"], ["email"] = user["email"]
            };
            if (grant["nonce"].Type == JTokenType.String) claims["nonce"] = grant["nonce"];
            string accessToken = Guid.NewGuid().ToString("N");
            // Access tokens are kept in Codes under an access: prefix with no expiry, so UserInfo
            // accepts them until the process ends. The answer still announces expires_in of 3600
            // seconds, after which an OAuth 2.0 server stops accepting a token.
            Codes["access:" + accessToken] = claims;
            Answer(context, 200, new JObject { ["access_token"] = accessToken, ["token_type"] = "Bearer", ["expires_in"] = 3600, ["id_token"] = SignToken(claims) });
        }

        static void UserInfo(HttpListenerContext context)
        {
            string header = context.Request.Headers["Authorization"] ?? "";
            string key = "access:" + (header.StartsWith("Bearer ") ? header.Substring(7) : "");
            if (!Codes.ContainsKey(key)) { Answer(context, 401, new JObject { ["error"] = "invalid_token" }); return; }
            var claims = Codes[key];
            Answer(context, 200, new JObject { ["sub"] = claims["sub"], ["name"] = claims["name"], ["given_name"] = claims["given_name"], ["family_name"] = claims["family_name"], ["email"] = claims["email"] });
        }

        static string SignToken(JObject claims)
        {
            string header = B64(Encoding.UTF8.GetBytes(new JObject { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = "stand-in" }.ToString(Formatting.None)));
            string unsigned = header + "." + B64(Encoding.UTF8.GetBytes(claims.ToString(Formatting.None)));
            return unsigned + "." + B64(Key.SignData(Encoding.ASCII.GetBytes(unsigned), CryptoConfig.MapNameToOID("SHA256")));
        }

        /// <summary>The claims of an id token this provider signed for the SSO client id and that has not expired, else null.</summary>
        static JObject ReadToken(string token)
        {
            string[] t = token.Split('.');
            try
            {
                if (t.Length != 3 || !Key.VerifyData(Encoding.ASCII.GetBytes(t[0] + "." + t[1]), CryptoConfig.MapNameToOID("SHA256"), FromB64(t[2]))) return null;
                var claims = JObject.Parse(Encoding.UTF8.GetString(FromB64(t[1])));
                bool valid = (string)claims["iss"] == BaseUrl && (string)claims["aud"] == (string)SsoSettings()["clientId"] && (long)claims["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                return valid ? claims : null;
            }
            catch (FormatException) { return null; }
        }

        static string B64(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static byte[] FromB64(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        // ---- form library, packages, diagnostics ---------------------------------------------

        /// <summary>The forms asked for that belong to the form set, read from forms/{id}.json.</summary>
        static void Forms(HttpListenerContext context, string formSetId, JArray ids)
        {
            string formSetFile = Path.Combine(Data, "formsets", formSetId + ".json");
            if (!File.Exists(formSetFile)) { Answer(context, 404, new JObject { ["Message"] = "Form set not found" }); return; }
            var inSet = JObject.Parse(File.ReadAllText(formSetFile))["forms"].Select(f => (int)f["id"]).ToList();
            var forms = ids.Select(id => (int)id).Where(inSet.Contains).Select(id => JToken.Parse(File.ReadAllText(Path.Combine(Data, "forms", id + ".json"))));
            Answer(context, 200, new JArray(forms));
        }

        static void SavePackage(HttpListenerContext context, JObject package)
        {
            var errors = new JObject();
            if (string.IsNullOrWhiteSpace((string)package["receiptNumber"])) errors["package.receiptNumber"] = new JArray("The receiptNumber field is required.");
            if (!File.Exists(Path.Combine(Data, "formsets", (int?)package["formSetId"] + ".json"))) errors["package.formSetId"] = new JArray("The form set does not exist.");
            if (errors.Count > 0) { Answer(context, 400, new JObject { ["Message"] = "The request is invalid.", ["ModelState"] = errors }); return; }

            string folder = Directory.CreateDirectory(Path.Combine(Data, "packages")).FullName;
            long id = (long?)package["id"] ?? 0;
            if (id <= 0 || !File.Exists(Path.Combine(folder, id + ".json")))
                id = Directory.GetFiles(folder, "*.json").Select(f => long.TryParse(Path.GetFileNameWithoutExtension(f), out long n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
            package["id"] = id;
            File.WriteAllText(Path.Combine(folder, id + ".json"), package.ToString(Formatting.None));
            Answer(context, 200, id);
        }

        /// <summary>
        /// get-on-hold answers the stored package; get-status answers its state as status.txt in
        /// the data folder says: pending, ready (the default) or failed.
        /// </summary>
        static void PackageStatus(HttpListenerContext context, string call, string formSetId, string packageId)
        {
            string file = Path.Combine(Data, "packages", packageId + ".json");
            var package = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
            if (package == null || (string)package["formSetId"] != formSetId) { Answer(context, 404, new JObject { ["Message"] = "Package not found" }); return; }
            if (call == "get-on-hold") { Answer(context, 200, package); return; }

            string statusFile = Path.Combine(Data, "status.txt");
            string state = File.Exists(statusFile) ? File.ReadAllText(statusFile).Trim().ToLowerInvariant() : "ready";
            string status = state != "failed" ? "PendingOLE" : package["oleProfileId"]?.Type != JTokenType.Integer && package["workflowPlanId"]?.Type == JTokenType.Integer ? "WorkflowPackageError" : "OLEPackageError";
            Answer(context, 200, new JObject
            {
                ["id"] = package["id"], ["formSetId"] = package["formSetId"], ["formSetName"] = package["formSetName"], ["receiptNumber"] = package["receiptNumber"],
                ["status"] = status, ["statusDescription"] = status, ["workItemId"] = state == "ready" ? package["id"] : null
            });
        }

        static void StoreDiagnostics(HttpListenerContext context, JObject model)
        {
            string data = (string)model["fileData"];
            if (string.IsNullOrEmpty(data)) { Answer(context, 400, new JObject { ["Message"] = "The request is invalid.", ["ModelState"] = new JObject { ["model.fileData"] = new JArray("The fileData field is required.") } }); return; }
            string folder = Directory.CreateDirectory(Path.Combine(Data, "diagnostics")).FullName;
            File.WriteAllBytes(Path.Combine(folder, $"client{(int?)model["clientId"]}-app{(int?)model["applicationId"]}-{DateTime.Now:yyyyMMddHHmmssfff}.zip"), Convert.FromBase64String(data));
            Answer(context, 200, true);
        }

        // ---- answers -------------------------------------------------------------------------

        static void AnswerFile(HttpListenerContext context, string name)
        {
            string file = Path.Combine(Data, name);
            if (File.Exists(file)) AnswerText(context, 200, "application/json", File.ReadAllText(file));
            else Answer(context, 404, new JObject { ["Message"] = "Not found" });
        }

        static void Answer(HttpListenerContext context, int status, JToken body) => AnswerText(context, status, "application/json", body.ToString(Formatting.None));

        static void AnswerText(HttpListenerContext context, int status, string type, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
