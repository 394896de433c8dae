using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DynIPUpdate.Common
{
	/// <summary>
	/// Encrypts the account passwords that the configuration tool stores and the service reads
	/// back, with a key both share.
	/// </summary>
	public class Cryptor
	{
		private static readonly byte[] _key = Encoding.ASCII.GetBytes("DynIPUpdate.Common.Cryptor.Key!!");
		private static readonly byte[] _iv = Encoding.ASCII.GetBytes("DynIPUpdate.IV16");

		/// <summary>
		/// Encrypt a text
		/// </summary>
		/// <returns>The cipher text in Base64</returns>
		public string Encrypt(string text)
		{
			return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(text), true));
		}

		/// <summary>
		/// Decrypt a text that <see cref="Encrypt"/> gave
		/// </summary>
		public string Decrypt(string encryptedText)
		{
			return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(encryptedText), false));
		}

		private byte[] Transform(byte[] data, bool encrypt)
		{
			using(Rijndael cipher = Rijndael.Create())
			using(ICryptoTransform transform = encrypt ? cipher.CreateEncryptor(_key, _iv) : cipher.CreateDecryptor(_key, _iv))
			{
				return transform.TransformFinalBlock(data, 0, data.Length);
			}
		}
	}
}
