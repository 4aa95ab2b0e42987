/*
 * Wraps a library access token so it also satisfies the app's IAccessToken interface.
 */
using System;
using Amazon.Auth.Map;
using Plugin.AmazonTokenManagement;

namespace Sonic.Authentication
{
    public class AccessToken : AmazonAccessToken, IAccessToken
    {
        /// <summary>
        /// Passes the remaining lifetime in whole seconds plus 60: an expiry 300.7 s away gives
        /// 360.
        /// </summary>
        public AccessToken(AmazonAccessToken token): base(token.Value, (int)(token.Expiration - DateTimeOffset.Now).TotalSeconds + 60)
        {
        }

        string IAccessToken.Value => Value;

        bool IAccessToken.HasValue => HasValue;

        DateTimeOffset IAccessToken.Expiration => Expiration;

        bool IAccessToken.IsExpired => IsExpired;
    }
}
