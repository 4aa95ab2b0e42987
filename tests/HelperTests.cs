/*
 * Unit tests for small helpers: a cookie's string form, the device serial id and its MD5 hash
 * helper, the console metric line and the access-token wrapper. Each test builds its objects
 * directly rather than through the container. The metric test swaps Console.Out for a StringWriter
 * and restores it in finally, so later tests still write to the real console even if the call
 * throws.
 */
using System;
using System.IO;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services.Panda;
using Sonic.Amazon.Authentication.AmazonAuthMap.Implementations.AuthPortal;
using Xunit;

namespace Sonic.Authentication.Tests
{
    public class HelperTests
    {
        [Fact]
        public void CookieStringHasEveryPartAndLeavesOutEmptyDomainAndPath()
        {
            var expires = new DateTime(2027, 1, 2, 3, 4, 5);
            var cookie = new WebsiteCookie
            {
                Name = "frc", Value = "abc", Domain = ".amazon.com", Path = "/", Secure = true, HttpOnly = true, Expires = expires
            };

            // The expected order is name=value, domain, path, secure, HttpOnly, then expires. The
            // expiry is joined by string concatenation, so it takes DateTime's current-culture
            // ToString form rather than a fixed cookie date format.
            Assert.Equal("frc=abc; domain=.amazon.com; path=/; secure; HttpOnly; expires=" + expires, cookie.CreateCookieString());

            // An empty domain and a null path must both be left out, as must the secure and
            // HttpOnly flags once false, leaving only name=value and the expiry.
            cookie.Domain = "";
            cookie.Path = null;
            cookie.Secure = false;
            cookie.HttpOnly = false;
            Assert.Equal("frc=abc; expires=" + expires, cookie.CreateCookieString());
        }

        [Fact]
        public void DeviceSerialIdIsAStableMd5()
        {
            var appInfo = new AppInfo();

            // 32 lowercase hex characters is the shape of an MD5 digest, and reading the property
            // twice must give the same value.
            Assert.Matches("^[0-9a-f]{32}$", appInfo.DeviceSerialId);
            Assert.Equal(appInfo.DeviceSerialId, appInfo.DeviceSerialId);
            // This is the standard MD5 digest of "abc" in lowercase hex, which pins the helper's
            // digest and its casing.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".ToHashString());
        }

        [Fact]
        public void WritePmetMetricWritesNameEqualsValue()
        {
            // The real console writer is kept so the finally block can put it back.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                new Logger().WritePmetMetric("AccessTokenRenewed", 3);
            }
            finally
            {
                Console.SetOut(console);
            }

            // The metric must come out as a whole line of name=value, so the check includes the
            // newline.
            Assert.Contains("AccessTokenRenewed=3" + System.Environment.NewLine, output.ToString());
        }

        [Fact]
        public void AccessTokenKeepsTheValueAndExpiryOfTheWrappedToken()
        {
            var wrapped = new AmazonAccessToken("Atza-value", 600);
            IAccessToken token = new AccessToken(wrapped);

            Assert.Equal("Atza-value", token.Value);
            // The wrapper's expiry may be up to one second earlier than the wrapped token's, but
            // never later.
            Assert.InRange(token.Expiration, wrapped.Expiration.AddSeconds(-1), wrapped.Expiration);
        }
    }
}
