/*
 * Describes an access token's value, presence, expiration and expired state.
 */
using System;

namespace Sonic.Authentication
{
	public interface IAccessToken
	{
		string Value { get; }

		bool HasValue { get; }

		DateTimeOffset Expiration { get; }

		bool IsExpired { get; }
	}
}
