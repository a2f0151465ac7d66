namespace SCMLib.Omits
{
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using SCMLib.Properties;

	/// <summary>
	/// One line of the custom registry key file, with three columns: name pattern, IP pattern and
	/// registry key.
	/// </summary>
	public class CustomRegistryKeyEntry
	{
		/// <summary>
		/// Имя сервера
		/// </summary>
		private string nameFilter;

		/// <summary>
		/// Адрес сервера
		/// </summary>
		private string ipFilter;

		/// <summary>
		/// Ключ в реестре
		/// </summary>
		private string key;

		/// <summary>
		/// Строка, по которой получили объект
		/// </summary>
		private string line;

		/// <summary>
		/// Парсер
		/// </summary>
		private OmitParser parser = new OmitParser();

		/// <summary>
		/// Получить ключ реестра
		/// </summary>
		public string RegistryKey
		{
			get
			{
				return this.key;
			}
		}

		private void SetRegistryKey(string key)
		{
			this.key = key;
		}

		/// <summary>
		/// Получить строку, по которой получили объект.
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
		/// Эскейпит строку таким образом, чтобы при сохранении в файл она
		/// была распозана верно.
		/// </summary>
		/// <param name="input">Строка для эскейпа.</param>
		/// <param name="columnNumber">Номер колонки строки.</param>
		/// <returns>Строка после эскейпа.</returns>
		public static string EscapeColumnString(string input, int columnNumber)
		{
			ColumnBehavior cb = new ColumnBehavior();
			// Escaping uses the same column rules as parsing, so a value written out this way is
			// read back unchanged.
			return OmitParser.EscapeColumnString(input, cb, columnNumber);
		}

		/// <summary>
		/// Инициализирует структуру
		/// </summary>
		/// <param name="line">Строка для инициализации</param>
		public void Init(string line)
		{
			this.SetLine(line);

			IList<string> l = this.parser.ParseInput(line, new ColumnBehavior());
			// Any column count other than three throws; the list reader reports that line and
			// skips it.
			if (l.Count != 3)
			{
				throw new System.ArgumentException(Resources.OmitExceptionColumnCount);
			}

			this.nameFilter = l[0];
			this.ipFilter = l[1];

			this.SetRegistryKey(l[2]);
		}

		/// <summary>
		/// Совпадает ли проверяемый объект с шаблоном
		/// </summary>
		/// <param name="sName">Имя сервера</param>
		/// <param name="sIp">Ip адрес сервера</param>
		/// <returns>true, если совпало, иначе false</returns>
		internal bool IsMatch(string sName, string sIp)
		{
			// Both filters are regular expressions matched without case; both must match for the
			// entry to apply.
			if (Regex.IsMatch(sName, this.nameFilter, RegexOptions.IgnoreCase))
			{
				return Regex.IsMatch(sIp, this.ipFilter, RegexOptions.IgnoreCase);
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
			private readonly bool[] columnHasWildcardSymbols = new bool[] { true, true, false };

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
					throw new System.ArgumentOutOfRangeException();
				}

				// A column number of 3 or more makes the array access throw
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
				// Empty columns stay as empty strings, and an empty pattern matches every input.
				return false;
			}
		}
	}
}
