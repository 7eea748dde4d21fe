/*
 * Holds the data of an authentication outcome and of single sign-on claims, and reads the HTTP
 * client library's default media type formatter collection by reflection. The two model classes
 * have only public fields and no behavior. AuthenticationResultModel nests an SSOClaimsModel in
 * its claims field.
 */
using System.Net.Http;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Newtonsoft.Json;

namespace selbeVio.Common.ClientTools
{
	public class AuthenticationResultModel {
		public string errorMessage;
		public bool forceChangePassword;
		public bool successful;
		public int userId;
		public bool linkSSO;
		public SSOClaimsModel claims;
		public string redirectUrl;
		public bool useRedirectUrl;
	}

	public class SSOClaimsModel {
		public string providerKey;
		public string name;
		public string givenName;
		public string surName;
		public string returnUrl;
		public string email;
	}

	public class HttpClientDefaults {
		/// <summary>
		/// Each read of this property repeats the reflection lookup, because nothing is cached.
		/// </summary>
		public static System.Net.Http.Formatting.MediaTypeFormatterCollection MediaTypeFormatters {
			get {
				// Reads the non-public static default formatter collection by reflection; if the
				// property is absent, propertyInfo is null and GetValue throws.
				var propertyInfo = typeof(System.Net.Http.HttpContentExtensions).GetProperty(
					"DefaultMediaTypeFormatterCollection",
					System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
				return (System.Net.Http.Formatting.MediaTypeFormatterCollection)propertyInfo.GetValue(null, null);
			}
		}
	}
}
