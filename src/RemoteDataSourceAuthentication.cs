using System.Collections.Generic;
using System.Linq;

namespace CALLATIA.DataTransfer
{
	/// <summary>
	/// Authentication definition to gain access to the target resource with.
	/// </summary>
	public class RemoteDataSourceAuthentication
	{
		/// <summary>
		/// Substitution tag for the username upon authentication.
		/// </summary>
		public const string SUBSTITUTION_MARKER_USERNAME = "username";

		/// <summary>
		/// Substitution tag for the password upon authentication.
		/// </summary>
		public const string SUBSTITUTION_MARKER_PASSWORD = "password";

		/// <summary>
		/// Unique name that can be used to identify this authentication record.
		/// </summary>
		public string Key { get; set; }

		/// <summary>
		/// Unique name of the other authentication record that provides this record with data. For example, another record might hold the generic authentication credentials (username/password), while this record might just hold a custom URL with substitution parameters.
		/// </summary>
		public string KeyReference { get; set; }

		/// <summary>
		/// Authentication scheme to use for authentication against the target resource.
		/// </summary>
		public RemoteDataSourceAuthenticationType Type { get; set; }

		#region OAuth specific settings

		/// <summary>
		/// The authentication protocol to use to authenticate at the target resource.
		/// </summary>
		public RemoteDataSourceAuthenticationProtocol Protocol { get; set; }

		/// <summary>
		/// The authentication scheme to use to authenticate at the target resource.
		/// </summary>
		public RemoteDataSourceAuthenticationScheme Scheme { get; set; }

		/// <summary>
		/// The authentication flow to use to authenticate at the target resource.
		/// </summary>
		public RemoteDataSourceAuthenticationFlow Flow { get; set; }

		/// <summary>
		/// Base URL used to call the authentication service and generate tokens for authentication.
		/// </summary>
		public string BaseUrl { get; set; }

		/// <summary>
		/// Sub path appended to the BaseUrl in order to address the authentication endpoint for this. Typically looks like this: oauth2/token
		/// </summary>
		public string TokenUrlPath { get; set; }

		/// <summary>
		/// jPath does describe where within the response the token value is stored.
		/// </summary>
		public string ResponseTokenJPath { get; set; }
		#endregion

		/// <summary>
		/// Username for the authentication upon authenticate at the target resource.
		/// </summary>
		public string User { get; set; }

		/// <summary>
		/// Password for the authentication upon authenticate at the target resource.
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// Encoded query string for additional query string params for the authentication.
		/// </summary>
		public string AuthenticationQueryString { get; set; }

		/// <summary>
		/// Additionally params for either header or request authentication.
		/// </summary>
		public List<KeyValuePair<string, string>> AuthenticationParams { get; set; }

		/// <summary>
		/// Encoded query string for substitution params on the URL upon authentication.
		/// </summary>
		public string UrlSubstitutionQueryString { get; set; }

		/// <summary>
		/// Additional substitution params on the URL upon authentication.
		/// </summary>
		public List<KeyValuePair<string, string>> UrlSubstitutionParams { get; set; }

		/// <summary>
		/// Describes the grant type part of authentication.
		/// </summary>
		public string GrantType
		{
			get
			{
				// Flows not listed here, including values outside the enum, give null, so callers
				// must handle a missing grant type.
				switch (this.Flow)
				{
					case RemoteDataSourceAuthenticationFlow.Hybrid:
						return "hybrid";
					case RemoteDataSourceAuthenticationFlow.Implicit:
						return "implicit";
					case RemoteDataSourceAuthenticationFlow.Password:
						return "password";
					case RemoteDataSourceAuthenticationFlow.ClientCredentials:
						return "client_credentials";
					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Inject loginname and password into params list.
		/// </summary>
		public void InjectLoginDataIntoAuthenticationParams()
		{
			// The user name is injected first. Any "{password}" text inside the user value is
			// therefore also replaced in the next step. If User is null or whitespace, the list
			// comes back unchanged and "{username}" stays in the values.
			AuthenticationParams = RemoteDataSourceAuthentication.InjectParameterIntoKeyValuePairList(AuthenticationParams, this.User, RemoteDataSourceAuthentication.SUBSTITUTION_MARKER_USERNAME);
			// Each call replaces the property with a new list, so references to the earlier list
			// do not see the substituted values.
			AuthenticationParams = RemoteDataSourceAuthentication.InjectParameterIntoKeyValuePairList(AuthenticationParams, this.Password, RemoteDataSourceAuthentication.SUBSTITUTION_MARKER_PASSWORD);
		}

		/// <summary>
		/// Injecting a parameter into a key value pair list by providing its substitution marker.
		/// </summary>
		/// <param name="kvList">Key value pair list as source for the injection.</param>
		/// <param name="paramValue">Value as target for the injection.</param>
		/// <param name="paramSubstitutionMarker">Marker that shows the location for the injection</param>
		/// <returns>new key value pair list with injection.</returns>
		public static List<KeyValuePair<string, string>> InjectParameterIntoKeyValuePairList(List<KeyValuePair<string, string>> kvList, string paramValue, string paramSubstitutionMarker)
		{
			// basic validation
			if (kvList == null || string.IsNullOrWhiteSpace(paramValue))
				return kvList;

			// new substitution params collection
			List<KeyValuePair<string, string>> myNewParams = new List<KeyValuePair<string, string>>();

			// copy parameters
			foreach (KeyValuePair<string, string> x in kvList)
			{
				// Only the exact token in braces is matched, e.g. "{username}", and every
				// occurrence in a value is replaced. Keys are never changed, and null or empty
				// values are copied through as they are.
				string newValue = string.IsNullOrEmpty(x.Value) || !x.Value.Contains("{" + paramSubstitutionMarker + "}")
					? x.Value
					: x.Value.Replace("{" + paramSubstitutionMarker + "}", paramValue);

				// Order and duplicate keys carry over unchanged, because each source pair gives
				// exactly one output pair.
				myNewParams.Add(new KeyValuePair<string, string>(x.Key, newValue));
			}

			// A new list is returned, so the caller's list stays untouched. The early return above
			// hands back the same instance instead, with placeholders still in place.
			return myNewParams;
		}

		/// <summary>
		/// Generate an URL by substituting injections and URL path parts.
		/// </summary>
		/// <param name="urlSubstitutionParams">list of key value pairs that are used to inject into the URL path.</param>
		/// <param name="baseUrl">Base URL of the target service.</param>
		/// <param name="urlPath">Additional URL path between base URL and further filter injections.</param>
		/// <returns></returns>
		public string GenerateUrl(List<KeyValuePair<string, string>> urlSubstitutionParams = null, string baseUrl = null, string urlPath = null)
		{
			// Each argument falls back to its property only when it is null; an empty string is
			// passed on as given. With no arguments the token endpoint is built from BaseUrl and
			// TokenUrlPath.
			return RemoteDataSource.GenerateUrl(urlSubstitutionParams ?? this.UrlSubstitutionParams, baseUrl ?? this.BaseUrl, urlPath ?? this.TokenUrlPath);
		}
		/// <summary>
		/// Convert Query String into a collection of KV pairs.
		/// </summary>
		/// <param name="queryString">Query string to use when creating the list.</param>
		/// <returns>List of filter params.</returns>
		public static List<KeyValuePair<string, string>> QueryStringToParams(string queryString = null)
		{
			// Parsing is delegated so that both classes split query strings the same way.
			return RemoteDataSource.QueryStringToParams(queryString);
		}

		/// <summary>
		/// Convert list of key/value filter parameters into URL encoded query string.
		/// </summary>
		/// <param name="kvList">List of key value pairs.</param>
		/// <returns>URL encoded query string.</returns>
		public static string ParamsToQueryString(List<KeyValuePair<string, string>> kvList = null)
		{
			// Encoding is delegated so that both classes build query strings the same way.
			return RemoteDataSource.ParamsToQueryString(kvList);
		}
	}
}
