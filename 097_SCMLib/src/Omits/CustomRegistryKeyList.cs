namespace SCMLib.Omits
{
	using System;
	using System.Collections.Generic;
	
	using SCMLib.ServerSessions.Listeners;

	public class CustomRegistryKeyList
	{
		/// <summary>
		/// Имя сервера
		/// </summary>
		private string moName;

		/// <summary>
		/// Cписок ключей реестра
		/// </summary>
		private List<CustomRegistryKeyEntry> entries = new List<CustomRegistryKeyEntry>();

		/// <summary>
		/// Инициализирует экземпляр класса CustomRegistryKeyList
		/// </summary>
		/// <param name="moName">Имя сервера</param>
		/// <param name="list">Список ключей реестра</param>
		public CustomRegistryKeyList(string moName, ICollection<CustomRegistryKeyEntry> list)
		{
			this.moName = moName;

			// Entries keep their file order; unlike CompressionList, no sorting is done.
			this.entries.AddRange(list);
		}

		public const string CustomRegistryKeysFileName = "customregistrykeys.txt";

		/// <summary>
		/// Читает список из файла
		/// </summary>
		/// <param name="lines">строки</param>
		/// <param name="errListener">слушатель ошибок</param>
		/// <returns>Список прочитанных файлов.</returns>
		public static ICollection<CustomRegistryKeyEntry> ReadLines(ICollection<string> lines, IExceptionListener errListener)
		{
			List<CustomRegistryKeyEntry> list = new List<CustomRegistryKeyEntry>();
			string line = null;

			// A bad line is reported with its own text and skipped, and parsing goes on with the
			// next line.
			foreach (string i in lines)
			{
				line = i;

				try
				{
					CustomRegistryKeyEntry entry = new CustomRegistryKeyEntry();

					entry.Init(line);
					list.Add(entry);
				}
				catch (Exception ex)
				{
					errListener.OnError(new OmitLineException(line, ex));
				}
			}

			return list;
		}

		/// <summary>
		/// Читает список из файла
		/// </summary>
		/// <param name="omitFileName">имя файла</param>
		/// <param name="errListener">слушатель ошибок</param>
		/// <returns>Список прочитанных файлов.</returns>
		public static ICollection<CustomRegistryKeyEntry> ReadFile(string omitFileName, IErrorListener errListener)
		{
			return ReadLines(OmitReader.ReadOmitFile(omitFileName), new ParseExceptionListener(omitFileName, errListener));
		}

		/// <summary>
		/// Получает ключи реестра для данного сервера
		/// </summary>
		/// <param name="serverName">Имя сервера</param>
		/// <returns>Ключи реестра для данного сервера</returns>
		public ICollection<string> GetRegistryKeys(string serverName)
		{
			List<string> keys = new List<string>();

			foreach (CustomRegistryKeyEntry entry in this.entries)
			{
				// Every matching entry adds its key, so the result can hold duplicates or be
				// empty.
				if (entry.IsMatch(this.moName, serverName))
				{
					keys.Add(entry.RegistryKey);
				}
			}

			return keys;
		}

		/// <summary>
		/// Получает строки списка
		/// </summary>
		/// <returns>Строки семплеров</returns>
		public ICollection<string> GetLines()
		{
			List<string> lines = new List<string>();

			foreach (CustomRegistryKeyEntry entry in this.entries)
			{
				lines.Add(entry.Line);
			}

			return lines;
		}
	}
}
