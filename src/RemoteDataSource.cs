/*
 * Describes one remote data source, filled by setting properties or from a
 * RemoteDataSourcesConfigurationItem, whose query strings it parses into key/value lists.
 * GenerateUrl joins BaseUrl and UrlPath and fills {name} placeholders from the substitution pairs.
 * QueryStringToParams and ParamsToQueryString convert between query strings and pair lists, with
 * '+' standing for a space in both directions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CALLATIA.DataTransfer
{
    public class RemoteDataSource
    {
        public string Key { get; set; }
        public string? KeyReference { get; set; } = null;
        public bool IsDefault { get; set; } = false;
        public string? BaseUrl { get; set; } = null;
        public string? UrlPath { get; set; } = null;
        public RemoteDataSourceAuthentication? Authentication { get; set; } = null;
        [DefaultValue(RemoteDataSourceType.None)]
        public RemoteDataSourceType Type { get; set; }
        [DefaultValue(RemoteDataSourceProtocol.None)]
        public RemoteDataSourceProtocol Protocol { get; set; }
        [DefaultValue(RemoteDataSourceDataAccessProtocol.None)]
        public RemoteDataSourceDataAccessProtocol DataAccessProtocol { get; set; }
        [DefaultValue(RemoteDataSourceDataAccessMethod.None)]
        public RemoteDataSourceDataAccessMethod DataAccessMethod { get; set; }
        public string? DataAccessQueryString { get; set; } = null;
        public List<KeyValuePair<string, string>>? DataAccessParams { get; set; } = null;
        public string? UrlSubstitutionQueryString { get; set; } = null;
        public List<KeyValuePair<string, string>>? UrlSubstitutionParams { get; set; } = null;
        public string? HttpClientFactoryKey { get; set; } = null;


        public RemoteDataSource()
        {
        }

        /// <summary>
        /// Copies the item's settings, parses both query strings into pair lists, and builds the
        /// authentication from the item's Auth_ fields; KeyReference, IsDefault and
        /// HttpClientFactoryKey are not copied.
        /// </summary>
        public RemoteDataSource(RemoteDataSourcesConfigurationItem configItem)
        {
            Key = configItem.Key;
            BaseUrl = configItem.BaseUrl;
            UrlPath = configItem.UrlPath;
            Type = configItem.Type;
            Protocol = configItem.Protocol;
            DataAccessProtocol = configItem.DataAccessProtocol;
            DataAccessMethod = configItem.DataAccessMethod;
            DataAccessQueryString = configItem.DataAccessQueryString;
            DataAccessParams = QueryStringToParams(configItem.DataAccessQueryString);
            UrlSubstitutionQueryString = configItem.UrlSubstitutionQueryString;
            UrlSubstitutionParams = QueryStringToParams(configItem.UrlSubstitutionQueryString);
            // GenerateRemoteDataSourceAuthentication returns the item's own Authentication object,
            // so this instance and configItem share it, and the lists parsed below appear on both.
            Authentication = configItem.GenerateRemoteDataSourceAuthentication();
            if (Authentication is not null)
            {
                Authentication.AuthenticationParams = RemoteDataSourceAuthentication.QueryStringToParams(Authentication.AuthenticationQueryString);
                Authentication.UrlSubstitutionParams = RemoteDataSourceAuthentication.QueryStringToParams(Authentication.UrlSubstitutionQueryString);
            }
        }

        public string GenerateUrl() => GenerateUrl(UrlSubstitutionParams, BaseUrl!, UrlPath!);
        public static string GenerateUrl(List<KeyValuePair<string, string>> urlSubstitutionParams, string? baseUrl, string urlPath) {
            // Example: BaseUrl "svc/api/" and UrlPath "/v1/{id}" give "svc/api/v1/{id}", and the
            // pair (id,"7") turns it into "svc/api/v1/7". A null or empty path adds no slash, and
            // placeholders without a matching pair stay as they are.
            string url = baseUrl?.TrimEnd('/') + (string.IsNullOrEmpty(urlPath) ? "" : "/") + urlPath?.TrimStart('/');
            if (urlSubstitutionParams is not null && urlSubstitutionParams.Any())
            {
                foreach (KeyValuePair<string, string> param in urlSubstitutionParams)
                {
                    url = url.Replace("{" + param.Key + "}", param.Value.ToString());
                }
            }
            return url;
        }

        /// <summary>
        /// Splits "?a=1&amp;b=x+y&amp;t=YQ==" into [(a,"1"), (b,"x y"), (t,"YQ==")]; a value keeps any
        /// further '=', and pairs without a non-empty key and value, such as "a=", are dropped.
        /// </summary>
        public static List<KeyValuePair<string, string>>? QueryStringToParams(string? queryString = null) {
            List<KeyValuePair<string, string>> @params = new List<KeyValuePair<string, string>>();
            foreach (string param in queryString?.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>()) {
                string[] keyValue = param.Split(new[] { '=' }, 2);
                if (keyValue.Length == 2 && keyValue[0].Length > 0 && keyValue[1].Length > 0) {
                    // '+' is read back as a space, as ParamsToQueryString writes spaces.
                    @params.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(keyValue[0].Replace('+', ' ')), Uri.UnescapeDataString(keyValue[1].Replace('+', ' '))));
                }
            }
            // A null query string, or one like "a=&b", therefore gives null rather than an empty
            // list.
            return @params.Any() ? @params : null;
        }

        public static string? ParamsToQueryString(List<KeyValuePair<string, string>>? kvList = null) {
            if(kvList is null || !kvList.Any()) {
                return null;
            }
            // Example: [(a,"x y"), (b,"1+1")] becomes "a=x+y&b=1%2B1". An empty value is written
            // as "k=", which QueryStringToParams drops on the way back.
            return string.Join("&", kvList.Select(x => Encode(x.Key) + '=' + Encode(x.Value)));
        }

        private static string Encode(string data) {
            // EscapeDataString writes a space as %20, which is then turned into '+'; null or empty
            // input gives an empty string.
            return !string.IsNullOrEmpty(data) ? Uri.EscapeDataString(data).Replace("%20", "+") : "";
        }
    }
}
