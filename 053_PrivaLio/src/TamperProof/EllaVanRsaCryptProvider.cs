using System.Diagnostics;
using System.Security.Cryptography;

namespace PrivaLio.TamperProof
{
	// Класс - обертка для класса RSACryptoServiceProvider - провайдйдер алгоритма шифрования/дешифрования RSA.
	public class EllaVanRsaCryptProvider
	{
		#region Public methods
		// Метод шифрует данные, используя алгоритм RSA. Подразумевается, что данные очень короткие. 
		// При этом, в качестве ключа используется ключ, предоставляемый классом RsaKeyProvider.
		public static byte[] RSAEncrypt(byte[] dataToEncrypt, bool DoOAEPPadding)
		{
			return RSAEncrypt(dataToEncrypt, RsaKeyProvider.GetKey(), DoOAEPPadding);
		}

		// Метод дешифрует данные, используя алгоритм RSA. Подразумевается, что данные очень короткие. 
		// При этом, в качестве ключа используется ключ, предоставляемый классом RsaKeyProvider.
		public static byte[] RSADecrypt(byte[] dataToDecrypt, bool DoOAEPPadding)
		{
			return RSADecrypt(dataToDecrypt, RsaKeyProvider.GetKey(), DoOAEPPadding);
		}
		#endregion

		#region Private methods
		// Метод шифрует данные, используя алгоритм RSA.
		// Подразумевается, что данные это хеш-код содержимого файла, следовательно,
		// небольшой длины.
		public static byte[] RSAEncrypt(byte[] dataToEncrypt, RSAParameters rsaKey, bool DoOAEPPadding)
		{
			try
			{
				byte[] encryptedData;
				using (RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider())
				{
					RSAalg.ImportParameters(rsaKey);
					encryptedData = RSAalg.Encrypt(dataToEncrypt, DoOAEPPadding);
				}
				return encryptedData;
			}
			catch (CryptographicException e)
			{
				Trace.TraceWarning("Can't encrypt file due to exception: {0}", e.ToString());
				return null;
			}
		}

		// Метод дешифрует данные, используя алгоритм RSA.
		// Подразумевается, что данные это хеш-код содержимого файла, следовательно,
		// небольшой длины.
		public static byte[] RSADecrypt(byte[] dataToDecrypt, RSAParameters rsaKey, bool DoOAEPPadding)
		{
			try
			{
				byte[] decryptedData;
				using (RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider())
				{
					RSAalg.ImportParameters(rsaKey);
					decryptedData = RSAalg.Decrypt(dataToDecrypt, DoOAEPPadding);
				}
				return decryptedData;
			}
			catch (CryptographicException e)
			{
				Trace.TraceWarning("Can't decrypt file due to exception: {0}", e.ToString());
				return null;
			}
		}
		#endregion
	}
}
