/*
 * Checks the sign-in portal address built by the shared container, and how the localization maps
 * UI cultures to portal cultures. It shares the "Container state" collection with SignInTests, so
 * xUnit runs them one after another rather than in parallel. The test also changes the thread's UI
 * culture and puts it back in finally.
 */
using System.Globalization;
using System.Threading;
using Amazon.Auth.Map;
using Autofac;
using Xunit;

namespace Sonic.Authentication.Tests
{
    [Collection("Container state")]
    public class PortalAddressTests
    {
        [Fact]
        public void FullUrlCarriesClientMarketplaceAndLanguageAndLocalesFollowTheMap()
        {
            var container = AmazonAuthContainer.Instance;
            var localization = container.Resolve<ILocalization>();
            var url = container.Resolve<IAuthPortalUrl>().FullUrl;

            Assert.StartsWith("https://www.amazon.com/ap/signin?openid.ns=", url);
            // Each value is checked with an ampersand on both sides, so it must appear as a whole
            // parameter in the middle of the query, neither first nor last.
            Assert.Contains("&openid.oa2.client_id=" + container.Resolve<IClientIdProvider>().GetClientId() + "&", url);
            Assert.Contains("&marketPlaceId=ATVPDKIKX0DER&", url);
            Assert.Contains("&language=" + localization.Culture + "&", url);

            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // The same localization instance is read after each change, so these pass only if
                // Culture is worked out from the current UI culture at each read. For example,
                // en-NZ maps to en_AE, and an unmapped culture such as fi-FI falls back to en_US.
                Assert.Equal("de_DE", CultureOf(localization, "de-DE"));
                Assert.Equal("fr_FR", CultureOf(localization, "fr-FR"));
                Assert.Equal("en_AE", CultureOf(localization, "en-NZ"));
                Assert.Equal("en_US", CultureOf(localization, "fi-FI"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        private static string CultureOf(ILocalization localization, string uiCulture)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
            return localization.Culture;
        }
    }
}
