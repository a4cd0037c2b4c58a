using System.Collections.Concurrent;
using System.Net.Http;
using Serilog;

namespace CALLATIA.DataTransfer
{
    // Flows
    // Implicit Flow: Browser does all in a single redirect (no refresh tokens),      client_id
    // Hybrid Flow:   Browser does part, backend does the rest (refresh tokens)       client_id
    // Password flow: Backend exchanges username-password for token (no refresh),     client_id, username, password
    // Client Credentials Flow: M2M - Machine to Machine                              client_id, client_secret
    // see more ...............: https://curity.io/resources/learn/oauth-flows/

    // Tokens:
    // Access Token: This token is a string that the OAuth client uses to make requests to the resource server.
    // See more ...: https://auth0.com/docs/tokens/access-token
    //
    // Refresh tokens: Refresh tokens are credentials that can be used to obtain access tokens. See more ...: https://auth0.com/docs/tokens/refresh-token
    //     (enable refresh tokens through your Client application's advanced settings.)
    //     For network and security reasons: https://auth0.com/docs/customize/extensions/authorization-extension/v2/configure-the-authorization-extension-grant
    //     use the appropriate network protocols to implement it into your application (HTTPS Only),
    //       don't store it in cookies, they need to be stored in a secure location such as the client's keychain.
    //       Only available in HTTPS, on the backend (only for Hybrid, but not Implicit).
    //     Also, you can add this additional authentication requirement, again for better security:
    //       https://auth0.com/docs/sso/current/sso-for-saml-apps/saml-sso-with-step-up-authentication
    public enum RemoteDataSourceAuthenticationFlow
    {
        /// <summary>
        /// None is the zero value, so an unset field reads as no flow.
        /// </summary>
        None,
        Implicit,  // SPA
        Hybrid,
        /// <summary>
        /// Needs username and password in addition to the client id, per the table above.
        /// </summary>
        Password,
        /// <summary>
        /// Machine to machine: needs client id and client secret, with no user involved.
        /// </summary>
        ClientCredentials
    }

    /// <summary>
    /// Like the other enums here, each starts with None at zero so a default-initialized setting
    /// never picks a real option.
    /// </summary>
    public enum RemoteDataSourceAuthenticationProtocol
    {
        None,
        Http,
        Https,
        Oidc
    }
    public enum RemoteDataSourceAuthenticationScheme
    {
        None,
        Bearer
    }
    public enum RemoteDataSourceAuthenticationType
    {
        None,
        Basic,
        JwtToken
    }
    /// <summary>
    /// Only the two HTTP methods Get and Post are modeled.
    /// </summary>
    public enum RemoteDataSourceDataAccessMethod
    {
        None,
        Get,
        Post
    }
    /// <summary>
    /// Selects the request style against the data source.
    /// </summary>
    public enum RemoteDataSourceDataAccessProtocol
    {
        None,
        Rest,
        GraphQl
    }
    public enum RemoteDataSourceProtocol
    {
        None,
        Http
    }
    public enum RemoteDataSourceType
    {
        None,
        Api
    }
}
