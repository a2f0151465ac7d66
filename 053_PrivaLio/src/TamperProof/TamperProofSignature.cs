using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace PrivaLio.TamperProof
{
	// Класс для подписывания и проверки подписи файла.
	public class TamperProofSignature
	{
		#region Public members
		// Строка - префикс для выделения проверочной строки.
		public static readonly string SignaturePrefix = "EllaVan";
		// Размер блока, с которым работает SHA-1.
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int HashAlgBlockSize = 50;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static UnicodeEncoding encoding = new UnicodeEncoding();
		#endregion
		#region Public properties
		public int HashAlgorythmBlockSize
		{
			get { return HashAlgBlockSize; }
			set { HashAlgBlockSize = value; }
		}
		#endregion

		#region Private methods
		// Метод проверяет, есть ли у данного файла ЭЦП.
		public bool CheckFileSignature(string filename, SignaturePlace place)
		{
			bool result = false;
			if( File.Exists(filename) )
			{
				byte[] signatureAsIs = null;
				try
				{
					byte[] signatureInFile = GetSignature(filename, place);
					signatureAsIs = signatureInFile;
					result = CheckSignature(filename, place, signatureAsIs);
				}
				catch (Exception) {}
			}
			return result;
		}
		
		// Метод проверяет, соответствует ли ЭЦП содержимому данного файла.
		bool CheckSignature(string filename, SignaturePlace place, byte [] signatureToCheck)
		{
			bool result = false;
			if( signatureToCheck != null && signatureToCheck.Length > 0 )
			{
				byte[] hashCalculated = CalculateCommonFileHashCode(filename);
				byte[] hashInSignature = EllaVanRsaCryptProvider.RSADecrypt(signatureToCheck, false);
				result = hashInSignature != null && hashCalculated.Length > 0 && BytesEqual(hashCalculated, hashInSignature);
			}
			return result;
		}

		// Метод сравнивает содержимое двух массивов байт.
		private static bool BytesEqual(byte[] a, byte[] b)
		{
			if( a.Length != b.Length )
				return false;
			int diff = 0;
			for( int i = 0; i < a.Length; i++ )
				diff |= a[i] ^ b[i];
			return diff == 0;
		}

		// Метод подписывает указанный файл, дописывая ЭЦП в него, если его там нет.
		public bool SignFile(string filename, SignaturePlace place)
		{
			bool result = false;
			if( File.Exists(filename) )
			{
				byte [] signatureInFile = GetSignature(filename, place);
				// В файле нет ЭЦП.
				if( signatureInFile.Length == 0 )
				{
					byte[] signature = CreateSignature(filename, false);
					WriteSignature(filename, signature, place);
					result = true;
				}
				else
					result = CheckSignature(filename, place, signatureInFile);
			}
			return result;
		}

		// Метод считывает ЭЦП из файла.
		// Возвращает пустой массив байт, если последняя строка не содержит ЭЦП.
		private byte[] GetSignature(string filename, SignaturePlace place)
		{
			string lastLine = null;
			byte[] result = null;
			if( File.Exists(filename) )
			{
				switch( place )
				{
					case SignaturePlace.Bottom:
						using( StreamReader fileReader = new StreamReader(File.Open(filename,FileMode.Open,FileAccess.ReadWrite,FileShare.ReadWrite)) )
						{
							string line = fileReader.ReadLine();
							while( line != null )
							{
								lastLine = line;
								line = fileReader.ReadLine();
							}
							if( lastLine != null )
							{
								if( lastLine.StartsWith(SignaturePrefix) )
								{
									if( lastLine.Length > SignaturePrefix.Length )
										result = Convert.FromBase64String(lastLine.Substring(SignaturePrefix.Length));
								}
								else
									result = new byte[]{};
							}
						}
						break;
					case SignaturePlace.Top:
						throw new Exception("Not implemented yet!");
				}
			}
			return result;
		}
		
		// Метод записывает в файл ЭЦП.
		private void WriteSignature(string filename, byte[] signatureToWnite, SignaturePlace place)
		{
			if(signatureToWnite != null)
			{
				switch(place)
				{
				case SignaturePlace.Bottom:
					using(StreamWriter sw = File.AppendText(filename))
					{
						sw.Write(Environment.NewLine);
						sw.Write(SignaturePrefix);
						sw.Write(Convert.ToBase64String(signatureToWnite));
					}
					break;
				case SignaturePlace.Top:
					throw new Exception("Not implemented yet!");
				}
			}
		}

		// Метод формирует ЭКЦП на основании содержимого файла.
		private byte[] CreateSignature(string filename, bool isCheckingSignature)
		{
			return EllaVanRsaCryptProvider.RSAEncrypt(CalculateCommonFileHashCode(filename),false);
		}

		// Метод определяет хеш-код заданного файла, за исключением строк,
		// начинающихся с заданного префикса, которые игнорятся из-за того,
		// что там записана ЭЦП.
		private byte[] CalculateCommonFileHashCode(string filename)
		{
			byte[] result = new byte[]{};
			if( File.Exists(filename) )
			{
				using( StreamReader fileReader = new StreamReader(File.Open(filename,FileMode.Open,FileAccess.ReadWrite,FileShare.ReadWrite)) )
				{
					EllaVanShaHashCodeProvider sha = new EllaVanShaHashCodeProvider();
					byte[] block = new byte[] {};
					string line = fileReader.ReadLine();
					if( line == null )
						return result;
					// Основной цикл кодирования блоков данных.
					while( line != null )
					{
						if( !line.StartsWith(SignaturePrefix) )
						{
							AddString(line, ref block);
							sha.ComputeBlock(block, HashAlgBlockSize, out block);
						}
						line = fileReader.ReadLine();
					}
					result = sha.ComputeFinalBlock(block);
				}
			}
			return result;
		}

		// Метод добавляет байты строки в конец блока.
		private void AddString(string line, ref byte[] block)
		{
			int lengthOfBlock = block.Length;
			Array.Resize(ref block, block.Length + encoding.GetBytes(line).Length);
			foreach(byte b in encoding.GetBytes(line))
			{
				block[lengthOfBlock] = b;
				lengthOfBlock++;
			}
		}

		private bool IsTrace()
		{
			return TraceHelper.TraceLevel == TraceLevel.Verbose;
		}
		#endregion
	}
}
