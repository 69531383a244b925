/*
 * Encrypts strings with AES-CBC under a key hashed by SHA-256 from fixed text. The Base64 output
 * carries a fresh IV from Aes.Create, followed by the ciphertext.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ObveZa.Basic.Data
{
	/// <summary>
	/// 保存データの暗号化（AES。先頭16バイトがIV）
	/// </summary>
	public static class Security
	{
		static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("ObveZa.Basic.Data.Security"));

		public static string EncryptString(string text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = key;
				byte[] encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
				byte[] result = new byte[aes.IV.Length + encrypted.Length];
				aes.IV.CopyTo(result, 0);
				encrypted.CopyTo(result, aes.IV.Length);
				return Convert.ToBase64String(result);
			}
		}

		public static string DecryptString(string text)
		{
			byte[] data = Convert.FromBase64String(text);
			using (Aes aes = Aes.Create())
			{
				aes.Key = key;
				// Bytes 0 to 15 are the IV and the rest is ciphertext. Input that isn't Base64, or
				// is under 16 bytes, throws.
				return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
			}
		}
	}
}
