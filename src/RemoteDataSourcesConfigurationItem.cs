/*
 * Extends RemoteDataSource with flat Auth_ string settings and turns them into a
 * RemoteDataSourceAuthentication. The generated object is stored in the inherited Authentication
 * property as well as returned, so later calls and any RemoteDataSource built from this item see
 * the same instance. Enum settings are parsed from text without regard to case.
 */
using System;

namespace CALLATIA.DataTransfer
{
    public class RemoteDataSourcesConfigurationItem : RemoteDataSource
    {
        public string? Auth_KeyReference { get; set; } = null;
        public string? Auth_Type { get; set; } = null;
        public string? Auth_Protocol { get; set; } = null;
        public string? Auth_Scheme { get; set; } = null;
        public string? Auth_Flow { get; set; } = null;
        public string? Auth_BaseUrl { get; set; } = null;
        public string? Auth_TokenUrlPath { get; set; } = null;
        public string? Auth_ResponseTokenJPath { get; set; } = null;
        public string? Auth_User { get; set; } = null;
        public string? Auth_Password { get; set; } = null;
        public string? Auth_AuthenticationQueryString { get; set; } = null;
        public string? Auth_UrlSubstitutionQueryString { get; set; } = null;


        public RemoteDataSourceAuthentication GenerateRemoteDataSourceAuthentication(bool keepExistingAuthentication = false, bool keepExistingAuthenticationIfAuthenticationTypeSet = false)
        {
            // The first flag on its own keeps an existing Authentication unconditionally. The
            // second flag, alone or with the first, keeps it only when its Type is not None.
            // Otherwise, or when Authentication is null, it is rebuilt from the Auth_ fields.
            if((keepExistingAuthentication || keepExistingAuthenticationIfAuthenticationTypeSet) && Authentication is not null)
            {
                if (!keepExistingAuthenticationIfAuthenticationTypeSet)
                {
                    return Authentication!;
                }
                if(Authentication!.Type != RemoteDataSourceAuthenticationType.None)
                {
                    return Authentication;
                }
            }
            // Enum.Parse throws on text that names no member, such as a misspelt Auth_Type, while
            // empty or null text maps to None.
            RemoteDataSourceAuthenticationType type = string.IsNullOrEmpty(Auth_Type) ? RemoteDataSourceAuthenticationType.None : (RemoteDataSourceAuthenticationType)Enum.Parse(typeof(RemoteDataSourceAuthenticationType), Auth_Type, true);
            // With Type None nothing is built, and the existing Authentication, possibly null, is
            // returned unchanged.
            if (type != RemoteDataSourceAuthenticationType.None) {
                Authentication = new RemoteDataSourceAuthentication() {
                    KeyReference = Auth_KeyReference,
                    Type = type,
                    Protocol = string.IsNullOrEmpty(Auth_Protocol) ? RemoteDataSourceAuthenticationProtocol.None : (RemoteDataSourceAuthenticationProtocol)Enum.Parse(typeof(RemoteDataSourceAuthenticationProtocol), Auth_Protocol, true),
                    Scheme = string.IsNullOrEmpty(Auth_Scheme) ? RemoteDataSourceAuthenticationScheme.None : (RemoteDataSourceAuthenticationScheme)Enum.Parse(typeof(RemoteDataSourceAuthenticationScheme), Auth_Scheme, true),
                    Flow = string.IsNullOrEmpty(Auth_Flow) ? RemoteDataSourceAuthenticationFlow.None : (RemoteDataSourceAuthenticationFlow)Enum.Parse(typeof(RemoteDataSourceAuthenticationFlow), Auth_Flow, true),
                    BaseUrl = Auth_BaseUrl,
                    TokenUrlPath = Auth_TokenUrlPath,
                    ResponseTokenJPath = Auth_ResponseTokenJPath,
                    User = Auth_User,
                    Password = Auth_Password,
                    AuthenticationQueryString = Auth_AuthenticationQueryString,
                    UrlSubstitutionQueryString = Auth_UrlSubstitutionQueryString
                };
            }
            return Authentication!;
        }
    }
}
