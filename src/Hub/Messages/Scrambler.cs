using System.Security.Cryptography;
using System.Text;

namespace PenPusher.Hub.Messages
{
	internal static class Scrambler
	{
		/// <summary>
		/// XORs the data with the SHA-256 digest of the UTF-8 imei, repeated. The length stays,
		/// and scrambling twice gives the data back.
		/// </summary>
		public static byte[] EncryptUsingImei(byte[] data, string imei)
		{
			byte[] key;
			using (SHA256 sha = SHA256.Create())
			{
				key = sha.ComputeHash(Encoding.UTF8.GetBytes(imei));
			}
			byte[] result = new byte[data.Length];
			for (int i = 0; i < data.Length; i++)
			{
				result[i] = (byte)(data[i] ^ key[i % key.Length]);
			}
			return result;
		}
	}
}
