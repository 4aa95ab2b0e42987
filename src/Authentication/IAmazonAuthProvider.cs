/*
 * Extends the general auth provider with an observable of auth-portal display events and requests
 * for the user profile and a Sonic ATZ token.
 */
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services.Panda;
using System;
using System.Threading.Tasks;

namespace Sonic.Authentication
{
    public interface IAmazonAuthProvider : IAuthProvider
    {
        IObservable<ShowAuthPortalEventArgs> ShowingAuthPortal();
        Task<PandaGetUserProfileResponse> GetUserProfile();
        Task<PandaRefreshAccessTokenResponse> GetSonicATZToken();
    }
}
