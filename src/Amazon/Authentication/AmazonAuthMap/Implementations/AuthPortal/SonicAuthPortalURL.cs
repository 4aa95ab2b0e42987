/*
 * Builds the sign-in URL for the auth portal. The constructor fixes a base address and an
 * OpenID/OAuth2 parameter set taken from the domain, client id and localization providers. FullUrl
 * joins these into one query string. The string is built on the first read and cached, so later
 * changes to Params or BaseUrl do not show in it.
 */
using System.Collections.Generic;
using System.Text;

using Amazon.Auth.Map;

namespace Sonic.Amazon.Authentication.AmazonAuthMap.Implementations.AuthPortal
{
    public class SonicAuthPortalURL : IAuthPortalUrl
    {
        private string _fullUrl;

        public SonicAuthPortalURL(ILocalization localization, IDomainProvider domainProvider, IClientIdProvider clientIdProvider)
        {
            BaseUrl = $"https://www.{domainProvider.GetDomain()}/ap/signin?";
            // The provider values and the culture are read once, here at construction, not each
            // time the URL is built.
            Params = new Dictionary<string, string>()
            {
                { "openid.ns", "http://specs.openid.net/auth/2.0" },
                { "openid.claimed_id", "http://specs.openid.net/auth/2.0/identifier_select" },
                { "openid.identity", "http://specs.openid.net/auth/2.0/identifier_select" },
                { "openid.mode", "checkid_setup" },
                { "openid.oa2.scope", "device_auth_access" },
                { "openid.ns.oa2", "http://www.amazon.com/ap/ext/oauth/2" },
                { "openid.oa2.response_type", "token" },
                { "openid.oa2.client_id", clientIdProvider.GetClientId() },
                { "language", localization.Culture },
                { "marketPlaceId", domainProvider.GetMarketplaceId() },
                { "openid.return_to", $"https://www.{domainProvider.GetDomain()}" },
                { "openid.pape.max_auth_age", "0" },
                { "openid.assoc_handle", "amzn_sonic_games_launcher" },
                { "pageId", "amzn_sonic_games_launcher" }
            };
        }

        public string BaseUrl { get; protected set; }

        public string FullUrl
        {
            get
            {
                if (_fullUrl != null)
                {
                    return _fullUrl;
                }
                StringBuilder urlBuilder = new StringBuilder();
                urlBuilder.Append(BaseUrl);

                // The flag puts an ampersand before every parameter but the first, giving
                // base?openid.ns=...&openid.claimed_id=.... Keys and values are appended as given,
                // in the dictionary's enumeration order.
                bool isFirstParam = true;
                Params.ForEach(item =>
                {
                    if (!isFirstParam)
                    {
                        urlBuilder.Append("&");
                    }
                    isFirstParam = false;

                    urlBuilder.Append(item.Key).Append("=").Append(item.Value);
                });

                _fullUrl = urlBuilder.ToString();
                return _fullUrl;
            }
        }

        public IDictionary<string, string> Params { get; }
    }
}
