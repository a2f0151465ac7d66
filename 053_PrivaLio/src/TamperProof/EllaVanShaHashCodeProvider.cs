using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace PrivaLio.TamperProof
{
	// Класс - обертка для класса SHA1CryptoServiceProvider, класса провайдера реализаций алгоритма
	// расчета хеш-кода SHA-1.
	public class EllaVanShaHashCodeProvider
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SHA1CryptoServiceProvider SHA;
		public EllaVanShaHashCodeProvider()
		{
			SHA = new SHA1CryptoServiceProvider();
		}

		// Метод кодирует очередную часть данных, используя заданный размер блоков.
		public void ComputeBlock(byte[] input, int blockSize, out byte[] output)
		{
			int pos = 0;
			// Максимум кодируем заданное количество блоков и выходим из цикла, при этом остаток
			// придется передать в output.
			while (input.Length - pos >= blockSize)
			{
				pos += SHA.TransformBlock(input, pos, blockSize, input, pos);
			}
			// Копируем остаток в буфер output.
			output = new byte[0];
			if (input.Length - pos > 0)
			{
				output = new byte[input.Length - pos];
				int i = 0;
				for (int k = pos; k < input.Length; k++)
				{
					output[i] = input[k];
					i++;
				}
			}
		}

		// Метод кодирует очередную часть данных. После этого поток инициализируется заново.
		public byte[] ComputeFinalBlock(byte [] input)
		{
			SHA.TransformFinalBlock(input, 0, input.Length);
			return SHA.Hash;
		}

		// Метод рассчитывает хещ-код указанного файла.
		// Результат возвращает в виде шестнадцатеричной строки.
		public static string GetFileHashCodeInHex(string filename)
		{
			return AD_Utils.ByteToHec(GetFileHashCodeInBytes(filename));
		}

		// Метод рассчитывает хеш-код заданного файла.
		// Результат возвращает в виде байтового массива.
		public static byte[] GetFileHashCodeInBytes(string filename)
		{
			SHA1CryptoServiceProvider SHA = new SHA1CryptoServiceProvider();
			using( FileStream FS = new FileStream(filename, FileMode.Open) )
			{
				return SHA.ComputeHash(FS);
			}
		}
	}
}
