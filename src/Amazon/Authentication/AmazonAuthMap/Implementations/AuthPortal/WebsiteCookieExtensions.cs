/*
 * Serialises a cookie into one Set-Cookie style string for Application.SetCookie.
 */
using System.Text;
using Amazon.Auth.Map.Services.Panda;

namespace Sonic.Amazon.Authentication.AmazonAuthMap.Implementations.AuthPortal
{
	public static class WebsiteCookieExtensions
	{
		/// <summary>
		/// Domain and path appear only when non-empty, and expires is always appended in the
		/// value's default format. Name a, value b and only secure set give a=b; secure; expires=…
		/// </summary>
		public static string CreateCookieString(this WebsiteCookie cookie)
		{
			var cookieValue = new StringBuilder();
			cookieValue.AppendFormat("{0}={1}", cookie.Name, cookie.Value);

			if (!string.IsNullOrEmpty(cookie.Domain))
			{
				cookieValue.AppendFormat("; domain={0}", cookie.Domain);
			}

			if (!string.IsNullOrEmpty(cookie.Path))
			{
				cookieValue.AppendFormat("; path={0}", cookie.Path);
			}

			if (cookie.Secure)
			{
				cookieValue.Append("; secure");
			}

			if (cookie.HttpOnly)
			{
				cookieValue.Append("; HttpOnly");
			}

			cookieValue.AppendFormat("; expires={0}", cookie.Expires);

			return cookieValue.ToString();
		}
	}
}
