using System;
using System.Security.Cryptography;
using System.Text;

namespace Belviro.Core.Crypto
{
	public static class Hash
	{
		public enum Algorithm
		{
			/// <summary>
			/// MD5, written as 32 lower-case hex digits.
			/// </summary>
			MD5,

			/// <summary>
			/// SHA-256, written as Base64.
			/// </summary>
			sha256Base64
		}

		/// <summary>
		/// Hashes the UTF-8 bytes of value followed by salt, so the same id always gives the same
		/// text and the id itself cannot be read back from it.
		/// </summary>
		public static string ComputeHash(string value, Algorithm algorithm, string salt)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value + salt);

			switch (algorithm)
			{
				case Algorithm.MD5:
					using (MD5 md5 = MD5.Create())
					{
						byte[] hash = md5.ComputeHash(bytes);
						StringBuilder hex = new StringBuilder(hash.Length * 2);
						foreach (byte b in hash)
						{
							hex.Append(b.ToString("x2"));
						}
						return hex.ToString();
					}

				case Algorithm.sha256Base64:
					using (SHA256 sha256 = SHA256.Create())
					{
						return Convert.ToBase64String(sha256.ComputeHash(bytes));
					}

				default:
					throw new ArgumentOutOfRangeException("algorithm");
			}
		}
	}
}
