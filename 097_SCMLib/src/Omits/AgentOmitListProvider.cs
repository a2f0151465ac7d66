namespace SCMLib.Omits
{
	using System.Collections.Generic;
	
	using SCMLib.ServerSessions.Listeners;

	/// <summary>
	/// Parses every rule file once, in the constructor, and holds the results for one managed
	/// object. Bad lines are reported to the error listener and skipped, so construction does not
	/// fail on malformed rules.
	/// </summary>
	public class AgentOmitListProvider : IOmitListProvider
	{
		/// <summary>
		/// Способы исключения колец отчетов.
		/// </summary>
		protected ICollection<OmitReportEntry> orlLines;

		/// <summary>
		/// Способы исключения колец хранилищ.
		/// </summary>
		protected ICollection<OmitReportEntry> oslLines;

		/// <summary>
		/// Имя УО.
		/// </summary>
		protected string moName;

		/// <summary>
		/// Список игнорируемых записей отчетов и детализации.
		/// </summary>
		protected OmitRecordOrDetails orod;

		/// <summary>
		/// Список исключенных из сбора разделов реестра или файлов.
		/// </summary>
		protected OmitCollectList ocl;

		/// <summary>
		/// Список исключенных из сбора разделов реестра при синтезах.
		/// </summary>
		protected OmitCollectList oscl;

		/// <summary>
		/// Игнорируемые ошибки.
		/// </summary>
		protected OmitErrorFilter oef;

		/// <summary>
		/// Список специальных ключей реестра.
		/// </summary>
		protected CustomRegistryKeyList cs;

		/// <summary>
		/// Список компрессоров.
		/// </summary>
		protected CompressionList cl;

		/// <summary>
		/// Слушатель ошибок.
		/// </summary>
		protected IErrorListener iel;

		/// <summary>
		/// Инициализирует новый экземпляр класса AgentOmitListProvider.
		/// </summary>
		/// <param name="moName">Имя сервера, к которому происходит подключение.</param>
		/// <param name="omitReportLines">Строки файла omitreports.txt.</param>
		/// <param name="omitStoreLines">Строки файла omitstore.txt.</param>
		/// <param name="customRegistryKeyLines">Строки файла customregistrykeys.txt.</param>
		/// <param name="omitCollectLines">Строки файла omitcollect.txt.</param>
		/// <param name="omitSitCollectLines">Строки файла omitsitcollect.txt.</param>
		/// <param name="omitErrorLines">Строки файла omiterrors.txt.</param>
		/// <param name="compressionListLines">Строки файла compression.txt.</param>
		/// <param name="iel">Слушатель ошибок.</param>
		public AgentOmitListProvider(
			string moName,
			ICollection<string> omitReportLines,
			ICollection<string> omitStoreLines,
			ICollection<string> customRegistryKeyLines,
			ICollection<string> omitCollectLines,
			ICollection<string> omitSitCollectLines,
			ICollection<string> omitErrorLines,
			IList<string> compressionListLines,
			IErrorListener iel)
		{
			this.moName = moName;
			this.iel = iel;

			// Report and store rules are kept as parsed lines, because the final list also depends
			// on the server name given later to GetOmitReportList or GetOmitStoreList.
			this.orlLines = OmitReportList.ReadLines(omitReportLines, new ParseExceptionListener(OmitReportList.OmitReportListName, iel));
			this.oslLines = OmitReportList.ReadLines(omitStoreLines, new ParseExceptionListener(OmitReportList.OmitStoreListName, iel));

			ParseExceptionListener keyListener = new ParseExceptionListener(CustomRegistryKeyList.CustomRegistryKeysFileName, this.iel);
			// Each parser gets its own listener named after its source file, so errors reported to
			// iel show which file the bad line came from.
			this.cs = new CustomRegistryKeyList(moName, CustomRegistryKeyList.ReadLines(customRegistryKeyLines, keyListener));

			ParseExceptionListener omitCollectListener = new ParseExceptionListener(OmitCollectList.OmitCollectListName, this.iel);
			this.ocl = new OmitCollectList(moName, OmitCollectList.ReadLines(omitCollectLines, omitCollectListener));

			ParseExceptionListener omitSitCollectListener = new ParseExceptionListener(OmitCollectList.OmitSitCollectListName, this.iel);
			this.oscl = new OmitCollectList(moName, OmitCollectList.ReadLines(omitSitCollectLines, omitSitCollectListener));

			ParseExceptionListener orListener = new ParseExceptionListener(OmitReportList.OmitReportListName, this.iel);
			// The report lines are parsed a second time, here as record and detail rules. A bad
			// line in that file can therefore be reported twice, once by each parser.
			this.orod = new OmitRecordOrDetails(OmitRecordOrDetails.ReadLines(omitReportLines, orListener), moName);
			
			ParseExceptionListener errorsignoredListener = new ParseExceptionListener(OmitErrorFilter.OmitErrorListName, this.iel);
			this.oef = new OmitErrorFilter(OmitErrorFilter.ReadLines(omitErrorLines, errorsignoredListener), moName);
			
			ParseExceptionListener compressionRulesListener = new ParseExceptionListener(CompressionList.CompressionListName, this.iel);
			// compressionListLines must be an IList, because CompressionList.ReadLines keeps each
			// line's position as its index.
			this.cl = new CompressionList(moName, CompressionList.ReadLines(compressionListLines, compressionRulesListener));
		}

		/// <summary>
		/// Получает список ключей реестра.
		/// </summary>
		/// <returns>Список ключей реестра для наблюдения.</returns>
		public CustomRegistryKeyList GetCustomRegistryKeysList()
		{
			return this.cs;
		}

		/// <summary>
		/// Получает список исключенных из сбора разделов реестра.
		/// </summary>
		/// <returns>Список исключенных из сбора разделов реестра.</returns>
		public OmitCollectList GetOmitCollectList()
		{
			return this.ocl;
		}

		/// <summary>
		/// Получает список исключенных из сбора разделов реестра.
		/// </summary>
		/// <returns>Список исключенных из сбора разделов реестра.</returns>
		public OmitCollectList GetOmitSitCollectList()
		{
			return this.oscl;
		}

		/// <summary>
		/// Получает список исключенных записей отчетов.
		/// </summary>
		/// <returns>Список исключенных записей отчетов.</returns>
		public OmitRecordOrDetails GetOmitReportArList()
		{
			return this.orod;
		}

		/// <summary>
		/// Получает список исключенных ошибок.
		/// </summary>
		/// <returns>Список исключенных ошибок.</returns>
		public OmitErrorFilter GetOmitErrorFilter()
		{
			return this.oef;
		}

		/// <summary>
		/// Получает список компрессоров.
		/// </summary>
		/// <returns>Список компрессоров.</returns>
		public CompressionList GetCompressionList()
		{
			return this.cl;
		}

		/// <summary>
		/// Загружает список способов исключения колец хранилищ.
		/// </summary>
		/// <param name="serverName">Имя сервера.</param>
		/// <returns>Список способов исключения колец хранилищ.</returns>
		public OmitReportList GetOmitStoreList(string serverName)
		{
			// Builds a new list on every call from the lines parsed in the constructor, so each
			// server name gets its own filtered result.
			OmitReportList r = new OmitReportList(this.moName, serverName, this.oslLines);

			return r;
		}

		/// <summary>
		/// Загружает список способов исключения отчетов.
		/// </summary>
		/// <param name="serverName">Имя сервера.</param>
		/// <returns>Список способов исключения отчетов.</returns>
		public OmitReportList GetOmitReportList(string serverName)
		{
			OmitReportList r = new OmitReportList(this.moName, serverName, this.orlLines);

			return r;
		}
	}
}
