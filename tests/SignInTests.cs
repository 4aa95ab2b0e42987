/*
 * Exercises the resolved sign-in provider from end to end. xUnit builds a new instance of the
 * class for each test: its constructor stores a known refresh token so no portal is needed, and
 * Dispose signs out so neither the stored token nor a cached access token carries into the next
 * test. The tests rely on the provider reading the refresh token through the same store they write
 * to. The "Container state" collection keeps them from running alongside PortalAddressTests.
 */
using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Autofac;
using Xunit;

namespace Sonic.Authentication.Tests
{
    /// <summary>
    /// Signed in as the first account of stubs/panda-accounts.txt; each test signs out after itself.
    /// </summary>
    [Collection("Container state")]
    public class SignInTests : IDisposable
    {
        private const string RefreshToken = "refresh-token-ada";
        private readonly IAmazonAuthProvider _provider = AmazonAuthContainer.Instance.Resolve<IAmazonAuthProvider>();
        private readonly ITokenProvider _tokenProvider = AmazonAuthContainer.Instance.Resolve<ITokenProvider>();

        public SignInTests()
        {
            _tokenProvider.SetRefreshToken(RefreshToken);
        }

        public void Dispose()
        {
            // Dispose cannot be async, so it blocks on sign-out, which clears the stored refresh
            // token before the next test's constructor sets it again.
            _provider.SignOutAsync().Wait();
        }

        [Fact]
        public async Task GetAccessTokenGivesATokenForAboutAnHour()
        {
            var token = await _provider.GetAccessTokenAsync();

            Assert.True(token.HasValue);
            Assert.False(token.IsExpired);
            // The token service gives 3600 s, and AmazonAccessToken subtracts its 60 s early
            // renewal, so the expiry lands near now plus 59 minutes. The range leaves about a
            // minute of slack either side.
            Assert.InRange(token.Expiration, DateTimeOffset.Now.AddMinutes(58), DateTimeOffset.Now.AddMinutes(60));
        }

        [Fact]
        public async Task RenewAccessTokenGivesANewValue()
        {
            var token = await _provider.GetAccessTokenAsync();
            var renewed = await _provider.RenewAccessTokenAsync();

            Assert.True(renewed.HasValue);
            // The first token is not yet expired, so this passes only if renewal asks the service
            // again rather than returning the cached token, and each issue gets a fresh GUID-based
            // value.
            Assert.NotEqual(token.Value, renewed.Value);
        }

        [Fact]
        public async Task GetUserProfileAsyncGivesTheAccountOfTheTokenAndFailsForAnUnknownToken()
        {
            var token = await _provider.GetAccessTokenAsync();
            var profile = await _provider.GetUserProfileAsync(token.Value);

            Assert.Equal("amzn1.account.ADA0001", profile.UserId);
            Assert.Equal("Ada Lovelace", profile.Name);
            Assert.Equal("ada@example.com", profile.Email);
            Assert.Equal("98101", profile.PostalCode);
            Assert.Equal("+1-206-555-0101", profile.MobileNumber);
            // The token service knows only the access tokens it has issued, so a made-up one must
            // be refused.
            await Assert.ThrowsAnyAsync<Exception>(() => _provider.GetUserProfileAsync("unknown-token"));
        }

        [Fact]
        public async Task GetUserProfileGivesTheSignedInAccount()
        {
            var profile = await _provider.GetUserProfile();

            Assert.Equal("amzn1.account.ADA0001", profile.user_id);
            Assert.Equal("ada@example.com", profile.email);
        }

        [Fact]
        public async Task GetSonicATZTokenGivesATokenForTheStoredSignInAndFailsWithNoneStored()
        {
            var scoped = await _provider.GetSonicATZToken();

            Assert.False(string.IsNullOrEmpty(scoped.access_token));
            // 3600 is the token service's fixed lifetime in seconds.
            Assert.Equal(3600, scoped.expires_in);

            // Clearing the store mid-test leaves no refresh token to exchange, so the next request
            // for a scoped token must fail.
            _tokenProvider.SetRefreshToken(null);
            await Assert.ThrowsAnyAsync<Exception>(() => _provider.GetSonicATZToken());
        }

        [Fact]
        public async Task SignOutForgetsTheStoredSignIn()
        {
            await _provider.GetAccessTokenAsync();

            Assert.True(await _provider.SignOutAsync());
            Assert.Null(_tokenProvider.GetRefreshToken());
        }

        [Fact]
        public async Task WithNothingStoredTheNoticeComesBeforeThePortal()
        {
            // Signing out first leaves no refresh token stored, so GetAccessTokenAsync takes the
            // portal path.
            await _provider.SignOutAsync();
            var notices = 0;
            using (_provider.ShowingAuthPortal().Subscribe(e => notices++))
            {
                // The portal is WPF, which Mono does not run: the call fails once the notice is out.
                await Assert.ThrowsAnyAsync<Exception>(() => _provider.GetAccessTokenAsync());
            }

            // Exactly one notice must arrive: it is raised once per portal attempt, and it still
            // counts even though the portal itself failed.
            Assert.Equal(1, notices);
        }
    }
}
