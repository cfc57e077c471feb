/*
 * The one hash the game sends to the server: the session id of a Facebook or game account
 * (FacebookSession, from the player id and the account id) and the checksum of a bundled text
 * file (ResourceFileCheckerRequest, the "sha" parameter). GetHash is the SHA-1 of the text's
 * UTF-8 bytes, written as 40 lower-case hexadecimal digits; the game server computes it the same
 * way to compare.
 */
using System.Security.Cryptography;
using System.Text;

public static class HashManager
{
	public static string GetHash(string text)
	{
		using (SHA1 sha = SHA1.Create())
		{
			byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}
}
