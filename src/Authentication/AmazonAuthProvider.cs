/*
 * Adapts the authentication and profile services to the app's auth provider interfaces. Token
 * calls are forwarded to the auth service and each result is wrapped in AccessToken. Profile calls
 * go to the profile service, and the typed variant copies the response fields into the app's
 * user-profile object.
 */
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services;
using Amazon.Auth.Map.Services.Panda;
using Amazon.Fuel.Common.Contracts;
using Plugin.AmazonTokenManagement;
using System.Threading.Tasks;
using System;

namespace Sonic.Authentication
{
    public class AmazonAuthProvider : IAmazonAuthProvider
    {
        /// <summary>
        /// Client id sent along with the refresh token in GetSonicATZToken.
        /// </summary>
        static readonly string SONIC_CLIENT_ID = "CLIENT_ID_PLACEHOLDER";

        private readonly IPandaService _pandaService;
        private readonly IAuthService _authService;
        private readonly ITokenProvider _tokenProvider;

        public AmazonAuthProvider(IAuthService authService, IPandaService pandaService, ITokenProvider tokenProvider)
        {
            _pandaService = pandaService;
            _authService = authService;
            _tokenProvider = tokenProvider;
        }

        /// <summary>
        /// ContinueWith runs the wrapping after the renewal completes, whatever state it ended in.
        /// </summary>
        public async Task<IAccessToken> RenewAccessTokenAsync()
        {
            // GetResult rethrows a faulted renewal as the original exception.
            return await _authService.RenewAccessTokenAsync().ContinueWith(accessTokenTask => {
                return new AccessToken(accessTokenTask.GetAwaiter().GetResult());
            });
        }

        public async Task<IAccessToken> GetAccessTokenAsync()
        {
            return await _authService.GetAccessTokenAsync().ContinueWith(accessTokenTask =>
            {
                return new AccessToken(accessTokenTask.GetAwaiter().GetResult());
            });
        }

        /// <summary>
        /// Wraps the raw token string for the call, then copies the response's snake_case fields
        /// onto the profile object; a null field stays null.
        /// </summary>
        public async Task<AmazonUserProfile> GetUserProfileAsync(string accessToken)
        {
            AmazonAccessToken token = new AmazonAccessToken(accessToken);
            // GetResult here likewise rethrows the original exception.
            var userResponse = await _pandaService.GetUserProfileAsync(token).ContinueWith(userProfileTask =>
            {
                return userProfileTask.GetAwaiter().GetResult();
            });

            return new AmazonUserProfile()
            {
                Email = userResponse.email,
                Name = userResponse.name,
                PostalCode = userResponse.postal_code,
                UserId = userResponse.user_id,
                MobileNumber = userResponse.mobile_number
            };
        }

        public async Task<bool> SignOutAsync()
        {
            return await _authService.SignOutAsync();
        }

        public IObservable<ShowAuthPortalEventArgs> ShowingAuthPortal()
        {
            return _authService.ShowingAuthPortal;
        }

        /// <summary>
        /// Unlike GetUserProfileAsync, this fetches the current token itself and returns the raw
        /// response.
        /// </summary>
        public async Task<PandaGetUserProfileResponse> GetUserProfile()
        {
            AmazonAccessToken accessToken = await _authService.GetAccessTokenAsync();
            return await _pandaService.GetUserProfileAsync(accessToken);
        }

        public async Task<PandaRefreshAccessTokenResponse> GetSonicATZToken()
        {
            // Exchanges the stored refresh token for a token scoped to the client id above.
            return await _pandaService.GetScopedAccessTokenAsync(_tokenProvider.GetRefreshToken(), SONIC_CLIENT_ID);
        }
    }
}
