using System;
using System.Globalization;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// Генератор имен файлов и каталоги для файлов.
	/// </summary>
	public class FileSystemObjectNameGenerator
	{
		/// <summary>
		/// When null or empty, names use the invariant culture default date format and parsing
		/// falls back to DateTime.Parse.
		/// </summary>
		public string DateTimeFormat { get; set; }

		/// <summary>
		/// Получает имя файла с учетом даты/времени создания файла.
		/// </summary>
		/// <param name="parameters">Параметры генерации имени файла.</param>
		/// <param name="time">Дата/время создания файла.</param>
		/// <returns>Имя файла.</returns>
		/// <exception cref="ArgumentNullException">Если параметр <paramref name="parameters"/> равен <c>null</c>.</exception>
		public string GetFileName(FileParameters parameters, DateTime time)
		{
			if (parameters == null) throw new ArgumentNullException("parameters");

			string fileName = GetObjectName(parameters, time);
			// The extension is appended as is, so it must include its leading dot to match
			// Path.GetExtension when the name is parsed back.
			if (!string.IsNullOrEmpty(parameters.Extension)) fileName += parameters.Extension;
			return fileName;
		}

		/// <summary>
		/// Получает имя каталога для файла с учетом даты/времени создания файла.
		/// </summary>
		/// <param name="parameters">Параметры генерации имени каталога.</param>
		/// <param name="time">Дата/время создания файла находящегося в каталоге.</param>
		/// <returns>Имя каталога.</returns>
		public string GetFolderName(Parameters parameters, DateTime time)
		{
			return GetObjectName(parameters, time);
		}

		/// <summary>
		/// Получает отформатированное имя объекта файловой системы.
		/// </summary>
		/// <param name="parameters">Параметры отображения.</param>
		/// <param name="time">Дата объекта.</param>
		/// <returns>Имя объекта файловой системы.</returns>
		private string GetObjectName(Parameters parameters, DateTime time)
		{
			// Name layout is prefix + date + suffix, e.g. prefix "log_", format "yyyyMMdd", suffix
			// "_a" give "log_20240105_a".
			var dateStr = GetDateString(time);
			var result = new StringBuilder();
			if (!string.IsNullOrEmpty(parameters.Prefix)) result.Append(parameters.Prefix);
			result.Append(dateStr);
			if (!string.IsNullOrEmpty(parameters.Suffix)) result.Append(parameters.Suffix);
			return result.ToString();
		}

		/// <summary>
		/// Получает дату из имени каталога.
		/// </summary>
		/// <param name="name">Имя каталога.</param>
		/// <param name="parameters">Параметры распознавания даты из имени каталога.</param>
		/// <returns>Дата распознанная из имени каталога.</returns>
		/// <exception cref="ArgumentNullException">Если параметр <paramref name="name"/> равен <c>null</c>.</exception>
		/// <exception cref="FormatException">Если значение параметра <paramref name="name"/> не соответствует шаблону.</exception>
		public DateTime ExtractFolderDate(string name, Parameters parameters)
		{
			return GetFileDate(name, parameters);
		}

		/// <summary>
		/// Получает дату из имени файла.
		/// </summary>
		/// <param name="fileName">Имя файла.</param>
		/// <param name="parameters">Параметры распознавания даты из имени файла.</param>
		/// <returns>Дата распознанная из имени файла.</returns>
		/// <exception cref="ArgumentNullException">Если параметры <paramref name="fileName"/> или <paramref name="parameters"/> равен <c>null</c>.</exception>
		/// <exception cref="FormatException">Если значение параметра <paramref name="fileName"/> не соответствует шаблону.</exception>
		public DateTime ExtractFileDate(string fileName, FileParameters parameters)
		{
			if (parameters == null) throw new ArgumentNullException("parameters");
			return GetFileDate(ExtractFileName(fileName, parameters.Extension), parameters);
		}

		/// <summary>
		/// Получает дату из имени каталога или файла системы.
		/// </summary>
		/// <param name="fileName">Имя каталога или файла системы.</param>
		/// <param name="parameters">Параметры распознавания даты из имени объекта файловой системы.</param>
		/// <returns>Дата распознанная из имени каталога или файла системы.</returns>
		/// <exception cref="ArgumentNullException">Если <paramref name="fileName"/> равен <c>null</c>.</exception>
		/// <exception cref="FormatException">Если значение параметра <paramref name="fileName"/> не соответствует шаблону.</exception>
		private DateTime GetFileDate(string fileName, Parameters parameters)
		{
			if (fileName == null) throw new ArgumentNullException("fileName");
			var dateStr = ExtractDateStringAfterPrefix(fileName, parameters.Prefix);
			dateStr = ExtractDateStringBeforeSuffix(dateStr, parameters.Suffix);
			// The null format provider means the current culture is used, while GetDateString
			// formats with the invariant culture when no format is set; a name may not parse back
			// on a machine with a different culture.
			return !string.IsNullOrEmpty(DateTimeFormat) ? DateTime.ParseExact(dateStr, DateTimeFormat, null) : DateTime.Parse(dateStr, null);
		}

		/// <summary>
		/// Извлекает часть строки представляющую дату.
		/// </summary>
		/// <param name="str">Строка из которой необходимо извлечь значение даты.</param>
		/// <param name="tag">Начальная метка строки даты.</param>
		/// <returns>Строка представляющая дату.</returns>
		private static string ExtractDateStringAfterPrefix(string str, string tag)
		{
			if (str == null) throw new ArgumentNullException("str");

			if (string.IsNullOrEmpty(tag)) return str;

			// The prefix check ignores case, so "LOG_20240105" matches the prefix "log_".
			if (!str.StartsWith(tag, StringComparison.OrdinalIgnoreCase))
				throw new FormatException(string.Format(CultureInfo.InvariantCulture, Resources.EFmt_DateStringNotStartsWith, str, tag));

			return str.Substring(tag.Length);
		}

		/// <summary>
		/// Извлекает часть строки представляющую дату.
		/// </summary>
		/// <param name="str">Строка из которой необходимо извлечь значение даты.</param>
		/// <param name="tag">Последняя метка строки даты.</param>
		/// <returns>Строка представляющая дату.</returns>
		private static string ExtractDateStringBeforeSuffix(string str, string tag)
		{
			if (str == null) throw new ArgumentNullException("str");

			if (string.IsNullOrEmpty(tag)) return str;

			if (!str.EndsWith(tag, StringComparison.OrdinalIgnoreCase))
				throw new FormatException(string.Format(CultureInfo.InvariantCulture, Resources.EFmt_DateStringNotEndsWith, str, tag));

			// Only the suffix length is cut, e.g. "20240105_a" with suffix "_a" gives "20240105".
			return str.Substring(0, str.Length - tag.Length);
		}

		/// <summary>
		/// Получает имя файла без учета расширения.
		/// </summary>
		/// <param name="fileName">Имя файла.</param>
		/// <param name="extension">Расширение файла.</param>
		/// <returns>Имя файла без расширения.</returns>
		/// <exception cref="ArgumentNullException">Если <paramref name="fileName"/> равен <c>null</c>.</exception>
		/// <exception cref="FormatException">Если расширение файла <paramref name="fileName"/> не равно значению параметра <paramref name="extension"/>.</exception>
		private static string ExtractFileName(string fileName, string extension)
		{
			if (fileName == null) throw new ArgumentNullException("fileName");

			if (string.IsNullOrEmpty(extension)) return fileName;

			// GetExtension keeps only the part after the last dot, so an expected extension like
			// ".tar.gz" never matches and always throws FormatException.
			var ext = System.IO.Path.GetExtension(fileName);

			if (string.Compare(extension, ext, StringComparison.OrdinalIgnoreCase) != 0)
				throw new FormatException(string.Format(CultureInfo.InvariantCulture, Resources.EFmt_FileExtNotExpected, extension, ext));

			// Cuts the actual extension length, which equals the expected one after the check
			// above.
			return fileName.Substring(0, fileName.Length - ext.Length);
		}

		/// <summary>
		/// Получает отформатированное значение даты или времени объекта файловой системы.
		/// </summary>
		/// <param name="time">Дата объекта.</param>
		/// <returns>Строка представляющая дату или время объекта файловой системы.</returns>
		private string GetDateString(DateTime time)
		{
			if (string.IsNullOrEmpty(DateTimeFormat)) return time.ToString(CultureInfo.InvariantCulture);

			// Without a provider the current culture supplies separators and names used by the
			// format.
			return time.ToString(DateTimeFormat);
		}

		/// <summary>
		/// Параметры для имен файлов.
		/// </summary>
		public class FileParameters : Parameters
		{
			/// <summary>
			/// Расширение имен файла.
			/// </summary>
			public string Extension { get; set; }

			/// <summary>
			/// Создает шаблон имени файла.
			/// </summary>
			/// <returns>Шаблон имени файла.</returns>
			public FileNameTemplate GetFileTemplate()
			{
				var template = new FileNameTemplate();
				BuildTemplate(template);
				template.Extension = Extension;
				return template;
			}

			/// <summary>
			/// Проверяет принадлежит ли имя файла выбранной группе файлов.
			/// </summary>
			/// <param name="file">Имя файла.</param>
			/// <param name="comparison">Регистр строк.</param>
			/// <returns>
			/// Булево значение указывающее принадлежит ли указанный файл к данной группе.
			/// Возвращает <c>False</c>, если файл не принадлежит к группе и <c>True</c>, если принадлежит.
			/// </returns>
			/// <exception cref="ArgumentNullException">Если параметр <paramref name="file"/> равен <c>null</c></exception>
			public bool IsFileMatched(string file, StringComparison comparison)
			{
				if (file == null) throw new ArgumentNullException("file");

				var result = IsMatched(file, comparison);
				if (result)
				{
					// This repeats the prefix check already done by IsMatched and so never changes
					// the result.
					result = Prefix == null || file.StartsWith(Prefix, comparison);
				}
				return result;
			}
		}

		/// <summary>
		/// Параметры генератора имен файловой системы.
		/// </summary>
		public class Parameters
		{
			/// <summary>
			/// Префикс имени объекта файловой системы.
			/// </summary>
			public string Prefix { get; set; }

			/// <summary>
			/// Суффикс имени объекта файловой системы.
			/// </summary>
			public string Suffix { get; set; }

			/// <summary>
			/// Формирует шаблон имени объекта файловой системы.
			/// </summary>
			/// <returns>Шаблон имени.</returns>
			public FileObjectNameTemplate GetTemplate()
			{
				var template = new FileObjectNameTemplate();
				BuildTemplate(template);
				return template;
			}

			/// <summary>
			/// Проверяет принадлежит ли имя файла группе файлов, определен по текстовой строке.
			/// </summary>
			/// <param name="str">Наименование объекта системы.</param>
			/// <param name="comparison">Способ сравнения строк.</param>
			public bool IsMatched(string str, StringComparison comparison)
			{
				if (str == null) throw new ArgumentNullException("str");

				// A null prefix matches every name; an empty prefix also matches, because
				// StartsWith with an empty string is true.
				if (Prefix != null)
				{
					return str.StartsWith(Prefix, comparison);
				}
				
				return true;
			}

			/// <summary>
			/// Формирует шаблон имени объекта системы.
			/// </summary>
			/// <param name="template">Шаблон имени файла системы.</param>
			protected void BuildTemplate(FileObjectNameTemplate template)
			{
				if (template == null) throw new ArgumentNullException("template");

				// The template is rebuilt from scratch, so calling this again on the same template
				// does not duplicate parts.
				template.Parts.Clear();

				if (!string.IsNullOrEmpty(Prefix))
				{
					template.Parts.Add(Prefix);
				}

				// "?" stands in for the date between the prefix and suffix parts.
				template.Parts.Add("?");

				if (!string.IsNullOrEmpty(Suffix))
				{
					template.Parts.Add(Suffix);
				}
			}
		}
	}
}
