namespace SCMLib.Omits
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using SCMLib.Properties;

	/// <summary>
	/// One line of the hub rule file, with four columns: name pattern, IP pattern, hub name and hub
	/// id.
	/// </summary>
	public class CompressionListEntry
	{
		/// <summary>
		/// Фильтр по имени сервера
		/// </summary>
		private string nameFilter;

		/// <summary>
		/// Фильтр по IP-адресу сервера
		/// </summary>
		private string ipFilter;

		/// <summary>
		/// Строка из списка правил компрессоров
		/// </summary>
		private string line;

		/// <summary>
		/// Индекс записи в списке
		/// </summary>
		private int index;

		/// <summary>
		/// Имя компрессора
		/// </summary>
		private string hubName;

		/// <summary>
		/// Id компрессора
		/// </summary>
		private string hubId;

		/// <summary>
		/// Парсер входных строк
		/// </summary>
		private OmitParser parser = new OmitParser();

		/// <summary>
		/// Возвращает строку из списка для вывода
		/// </summary>
		public string Line
		{
			get
			{
				return this.line;
			}
		}

		private void SetLine(string line)
		{
			this.line = line;
		}

		/// <summary>
		/// Возвращает индекс размещения строки
		/// в файле
		/// </summary>
		public int Index
		{
			get
			{
				return this.index;
			}
		}

		private void SetIndex(int index)
		{
			this.index = index;
		}

		/// <summary>
		/// Возвращает сервер-компрессор
		/// </summary>
		public string HubName
		{
			get
			{
				return this.hubName;
			}
		}

		private void SetHubName(string hubName)
		{
			this.hubName = hubName;
		}

		/// <summary>
		/// Возвращает id компрессора
		/// </summary>
		public string HubId
		{
			get
			{
				return this.hubId;
			}
		}

		private void SetHubId(string hubId)
		{
			this.hubId = hubId;
		}

		/// <summary>
		/// Инициализация строки из списка правил компрессоров
		/// </summary>
		/// <param name="line">Строка из списка для инициализации</param>
		/// <param name="index">Индекс строки в списке</param>
		public void Init(string line, int index)
		{
			this.SetLine(line);
			this.SetIndex(index);

			// The first two columns allow wildcards and the last two do not, as set by
			// ColumnBehavior.
			IList<string> l = this.parser.ParseInput(line, new ColumnBehavior());
			// Any column count other than four throws, and the list reader reports that line and
			// skips it.
			if (l.Count != 4)
			{
				throw new ArgumentException(Resources.OmitExceptionColumnCount);
			}

			this.nameFilter = l[0];
			this.ipFilter = l[1];

			this.SetHubName(l[2]);
			this.SetHubId(l[3]);
		}

		/// <summary>
		/// Проверяет совпадение входной строки с запиьсью в списке
		/// </summary>
		/// <param name="serverName">Имя сервера</param>
		/// <param name="ipAddress">IP-aдрес сервера</param>
		/// <returns>true, если серевер содержится в записи, иначе false;</returns>
		internal bool IsMatch(string serverName, string ipAddress)
		{
			// Patterns are used as regular expressions, ignoring case. The IP filter is checked
			// only when the name filter matches.
			if (Regex.IsMatch(serverName, this.nameFilter, RegexOptions.IgnoreCase))
			{
				return Regex.IsMatch(ipAddress, this.ipFilter, RegexOptions.IgnoreCase);
			}

			return false;
		}

		/// <summary>
		/// Behavior for setting column parameters of OmitReport entries
		/// </summary>
		private class ColumnBehavior : IColumnBehavior
		{
			/// <summary>
			/// Here is storing info which column supports wildcard characters
			/// </summary>
			private readonly bool[] columnHasWildcardSymbols = new bool[] { true, true, false, false };

			/// <summary>
			/// Returns whether a column supports wildcard
			/// characters
			/// </summary>
			/// <param name="columnNumber">The number of column to check</param>
			/// <returns>Returns whether a column with the
			/// specified number supports wildcard characters</returns>
			public bool SupportWildcards(int columnNumber)
			{
				if (columnNumber < 0)
				{
					throw new ArgumentOutOfRangeException();
				}

				// A column number of 4 or more makes the array access throw
				// IndexOutOfRangeException.
				return this.columnHasWildcardSymbols[columnNumber];
			}

			/// <summary>
			/// Returns whether a column parser needs to
			/// parse empty string into null
			/// </summary>
			/// <param name="columnNumber">The number of column to check</param>
			/// <returns>Returns whether a column with the
			/// specified number should be parsed
			/// empty string -> null</returns>
			public bool ParseEmptyString(int columnNumber)
			{
				// Empty columns stay as empty strings and are never turned into null, so an empty
				// filter pattern matches any input.
				return false;
			}
		}
	}
}
