/*
 * Contract for getting or renewing access tokens, fetching a user profile for a given token, and
 * signing out.
 */
using System.Threading.Tasks;
using Amazon.Fuel.Common.Contracts;

namespace Sonic.Authentication
{
	public interface IAuthProvider
	{
		Task<IAccessToken> RenewAccessTokenAsync();
		Task<IAccessToken> GetAccessTokenAsync();
		Task<AmazonUserProfile> GetUserProfileAsync(string accessToken);
		Task<bool> SignOutAsync();
	}
}
