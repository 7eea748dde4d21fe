/*
 * Keeps process-wide static connection settings and the current user's credentials. The async
 * logout clears them and then tells the server.
 */
using System.Net.Http;
using System.Threading.Tasks;
using selbeVio.Common.Models;

namespace selbeVio.Common.ClientTools
{
    /// <summary>
    /// holds common parameters for client connection objects
    /// </summary>
    public class ClientConnectionScope
    {
        public static string ApplicationContext { get; set; }

        public static string ServerUrl { get; set; }
             
		public static SSOModel SSOSettings { get; set; }

        public static bool SupressLoginForm { get; set; }

        public static string UserId { get; set; }
        public static string Password { get; set; }

        /// <summary>
        /// The credentials and the stored credential entry are cleared before the request, so they
        /// are gone even if the POST fails. Any exception from the request is swallowed and
        /// reported as false.
        /// </summary>
        public static async Task<bool> LogOutAsync(HttpClient client)
        {
            UserId = string.Empty;
            Password = string.Empty;
            // This deletes the entry whose target is ApplicationContext, so ApplicationContext
            // must still be set when this runs.
            CredentialManager.Delete();

            try
            {
                using (var response = await client.PostAsync("/api/system/logout", null).ConfigureAwait(false))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch 
            {
                return false;
            }
        }
    }
}
