/*
 * Holds the query parameter key under which the access token arrives.
 */
namespace Sonic.Amazon.Authentication.AmazonAuthMap
{
    class Constants
    {
        public const string AuthTokenParamKey = "openid.oa2.access_token";

    }
}
