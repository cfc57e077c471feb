/*
 * Encrypts the Facebook ids and game-account logins that the requests send, and decrypts the ones
 * the server returns (MobileAccountModificationRequest, AuthRequest).
 *
 * Scheme (the game server uses the same):
 *   - cipher Triple-DES in CBC mode with PKCS7 padding;
 *   - key = UTF-8 bytes of GameSettings.TripleDESKey (24 bytes), IV = UTF-8 bytes of
 *     GameSettings.TripleDESIV (8 bytes);
 *   - plain text = the UTF-8 bytes of the string;
 *   - encrypted text = the cipher bytes as upper-case hexadecimal, two digits a byte, so it is safe
 *     in a query string and in a '#'-separated reply.
 * Example: Encrypt("-1") gives 16 hex digits (one 8-byte block), and Decrypt of them gives "-1".
 * A null string stays null both ways.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TD.Encryption
{
	public static class TripleDESCoder
	{
		public static string Encrypt(string text)
		{
			if (text == null)
			{
				return null;
			}

			using (TripleDES des = CreateCipher())
			using (ICryptoTransform encryptor = des.CreateEncryptor())
			{
				byte[] plain = Encoding.UTF8.GetBytes(text);
				byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
				return BitConverter.ToString(cipher).Replace("-", string.Empty);
			}
		}

		public static string Decrypt(string text)
		{
			if (text == null)
			{
				return null;
			}

			byte[] cipher = new byte[text.Length / 2];
			for (int i = 0; i < cipher.Length; i++)
			{
				cipher[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
			}

			using (TripleDES des = CreateCipher())
			using (ICryptoTransform decryptor = des.CreateDecryptor())
			{
				byte[] plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
				return Encoding.UTF8.GetString(plain);
			}
		}

		private static TripleDES CreateCipher()
		{
			TripleDES des = TripleDES.Create();
			des.Mode = CipherMode.CBC;
			des.Padding = PaddingMode.PKCS7;
			des.Key = Encoding.UTF8.GetBytes(GameSettings.TripleDESKey);
			des.IV = Encoding.UTF8.GetBytes(GameSettings.TripleDESIV);
			return des;
		}
	}
}
