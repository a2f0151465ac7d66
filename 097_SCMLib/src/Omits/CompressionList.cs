namespace SCMLib.Omits
{
	using System;
	using System.Collections.Generic;
	
	using SCMLib.ServerSessions.Listeners;

	/// <summary>
	/// содержит список компрессоров, фильтр по имени и ip
	/// </summary>
	public class CompressionList
	{
		/// <summary>
		/// The constant holds the rule file's name; error reports use it as the source label.
		/// </summary>
		public const string CompressionListName = "DataCollectingHubs.txt";

		/// <summary>
		/// Имя УО
		/// </summary>
		private string moName;

		/// <summary>
		/// Список правил задания компрессоров 
		/// </summary>
		private List<CompressionListEntry> entries = new List<CompressionListEntry>();

		/// <summary>
		/// Инициализирует экземпляр класса CompressionList
		/// </summary>
		/// <param name="moName">имя сервера</param>
		/// <param name="list">Список правил задания компрессоров</param>
		public CompressionList(string moName, ICollection<CompressionListEntry> list)
		{
			this.moName = moName;

			this.entries.AddRange(list);
			// Entries are sorted by their line index, so the first matching rule in file order
			// wins in GetHub and GetHubId.
			this.entries.Sort(new CompareByIndex());
		}

		/// <summary>
		/// Читает список из файла
		/// </summary>
		/// <param name="lines">строки</param>
		/// <param name="errListener">слушатель ошибок</param>
		/// <returns>Список прочитанных правил.</returns>
		public static ICollection<CompressionListEntry> ReadLines(IList<string> lines, IExceptionListener errListener)
		{
			CompressionListEntry entry;
			List<CompressionListEntry> list = new List<CompressionListEntry>();

			for (int i = 0; i < lines.Count; i++)
			{
				try
				{
					entry = new CompressionListEntry();
					
					// The line's position i is stored as its index; lines that fail to parse are
					// skipped but keep the numbering of the lines after them.
					entry.Init(lines[i], i);
					list.Add(entry);
				}
				catch (Exception ex)
				{
					errListener.OnError(new OmitLineException(lines[i], ex));
				}
			}

			return list;
		}

		/// <summary>
		/// Читает список из файла
		/// </summary>
		/// <param name="omitFileName">имя файла</param>
		/// <param name="errListener">слушатель ошибок</param>
		/// <returns>Список прочитанных правил.</returns>
		public static ICollection<CompressionListEntry> ReadFile(string omitFileName, IErrorListener errListener)
		{
			return ReadLines(OmitReader.ReadOmitFile(omitFileName), new ParseExceptionListener(omitFileName, errListener));
		}

		/// <summary>
		/// Получает имя компрессора для сервера
		/// </summary>
		/// <param name="serverName">имя сервера</param>
		/// <returns>имя компрессора</returns>
		public string GetHub(string serverName)
		{
			foreach (CompressionListEntry entry in entries)
			{
				// moName is passed as the name argument and serverName as the IP argument of
				// IsMatch.
				if (entry.IsMatch(this.moName, serverName))
				{
					return entry.HubName;
				}
			}

			// Returns null when no rule matches; callers must handle that case.
			return null;
		}

		/// <summary>
		/// Получает id компрессора для сервера
		/// </summary>
		/// <param name="serverName">имя сервера</param>
		/// <returns>id компрессора</returns>
		public string GetHubId(string serverName)
		{
			foreach (CompressionListEntry entry in entries)
			{
				if (entry.IsMatch(this.moName, serverName))
				{
					return entry.HubId;
				}
			}

			return null;
		}

		/// <summary>
		/// Получить строки для вывода
		/// </summary>
		/// <returns>Коллекция строк</returns>
		public IList<string> GetLines()
		{
			List<string> lines = new List<string>();

			foreach (CompressionListEntry entry in entries)
			{
				lines.Add(entry.Line);
			}

			return lines;
		}

		/// <summary>
		/// Компаратор для сортировки записей по порядковому номеру
		/// </summary>
		private class CompareByIndex : IComparer<CompressionListEntry>
		{
			/// <summary>
			/// Метод сравнения
			/// </summary>
			/// <param name="a">Первая запись</param>
			/// <param name="b">Вторая запись</param>
			/// <returns>результат сравнения</returns>
			public int Compare(CompressionListEntry a, CompressionListEntry b)
			{
				return a.Index.CompareTo(b.Index);
			}
		}
	}
}
