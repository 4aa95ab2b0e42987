/*
 * Hashing helpers that turn strings or bytes into digests and lowercase hex text.
 */
using System.Security.Cryptography;
using System.Text;

namespace Sonic.Authentication
{
	public static class HashExtensions
	{
		public static byte[] ToHash(this string content, string hashName, Encoding encoding)
		{
			return encoding.GetBytes(content).ToHash(hashName);
		}

		public static byte[] ToHash(this byte[] content, string hashName)
		{
			using (var hashAlgorithm = CreateHashAlgorithm(hashName))
			{
				return hashAlgorithm.ComputeHash(content);
			}
		}

		/// <summary>
		/// Defaults to MD5 over Encoding.Default, giving a 32-character hex string.
		/// </summary>
		public static string ToHashString(this string content)
		{
			return content.ToHashString("MD5");
		}

		public static string ToHashString(this string content, string hashName)
		{
			return content.ToHashString(hashName, Encoding.Default);
		}

		public static string ToHashString(this string content, string hashName, Encoding encoding)
		{
			return content.ToHash(hashName, encoding).ToHexString();
		}

		/// <summary>
		/// Two lowercase digits per byte, so 0x0A becomes 0a and the length is twice the byte
		/// count.
		/// </summary>
		public static string ToHexString(this byte[] content)
		{
			var builder = new StringBuilder(content.Length*2);
			foreach (var b in content)
			{
				builder.Append(b.ToString("x2"));
			}

			return builder.ToString();
		}

		/// <summary>
		/// An unrecognised name makes HashAlgorithm.Create return null, and ToHash then fails with
		/// a NullReferenceException.
		/// </summary>
		private static HashAlgorithm CreateHashAlgorithm(string hashName)
		{
			return HashAlgorithm.Create(hashName);
		}
	}
}
