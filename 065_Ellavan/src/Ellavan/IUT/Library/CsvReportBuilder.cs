using System.Collections.Generic;

namespace Ellavan.IUT.Library
{
	/// <summary>
	/// Sends header and rows to a CsvFile, one line each; GetReport closes the file and returns its
	/// path, so it must come last, because further rows would throw ObjectDisposedException.
	/// </summary>
	public sealed class CsvReportBuilder : ReportBuilder
	{
		private readonly CsvFile _csvFile;

		public CsvReportBuilder(CsvFile file)
		{
			this._csvFile = file;
		}

		public override void BuildHeader(IEnumerable<string> columns)
		{
			foreach (var column in columns)
				this._csvFile.AppendValue(column);
			this._csvFile.InsertNewLine();
		}

		public override void BuildRow(IEnumerable<string> cells)
		{
			foreach (var cell in cells)
				this._csvFile.AppendValue(cell);
			this._csvFile.InsertNewLine();
		}

		public override string GetReport()
		{
			this._csvFile.CloseWriter();
			return this._csvFile.FileName;
		}
	}
}
