/*
 * Writes a delimited text file one value at a time, tracking whether the next value starts a row
 * so a delimiter goes only between values. The delimiter is the culture's list separator unless it
 * equals the decimal separator. Values containing the delimiter, a quote or a newline are quoted.
 * Dispose and CloseWriter both end writing, after which appending throws ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Ellavan.IUT.Library
{
	public class CsvFile : IDisposable
	{
		private readonly StreamWriter _StreamWriter;

		private readonly string _fileName = string.Empty;
		public string FileName => this._fileName;

		private bool _isDisposed;

		/// <summary>
		/// Starts as the culture's list separator; CheckDelimeter may change it to a semicolon.
		/// </summary>
		private string _delimeter = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
		private bool _isNewRow = true;

		public CsvFile(string outputFile)
		{
			this._fileName = outputFile;
			this.CheckDelimeter();
			this.CheckResultFile();
			this._StreamWriter = new StreamWriter(outputFile);
		}

		private void CheckResultFile()
		{
			// An existing file is logged and deleted before the writer is opened.
			if (File.Exists(this._fileName))
			{
				Trace.TraceError(string.Format("Trying to use the file {0} but it had already existed. Delete it.", this._fileName));
				File.Delete(this._fileName);
			}
		}

		public void AppendValue(string value)
		{
			if (this._isDisposed)
				throw new ObjectDisposedException(this.ToString());

			if (this._isNewRow)
				this._isNewRow = false;
			else
				this._StreamWriter.Write(this._delimeter);

			// value must not be null, since Contains is called on it. Quotes are doubled and the
			// whole value wrapped, so a"b becomes "a""b".
			if (value.Contains(this._delimeter) || value.Contains("\"") || value.Contains(Environment.NewLine))
			{
				value = value.Replace("\"", "\"\"");
				value = string.Format("\"{0}\"", value);
			}
			this._StreamWriter.Write(value);
		}

		public void InsertNewLine()
		{
			if (this._isDisposed)
				throw new ObjectDisposedException(this.ToString());

			this._StreamWriter.Write(Environment.NewLine);
			this._isNewRow = true;
		}

		private void CheckDelimeter()
		{
			string numberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			// Where both separators are a comma, numbers would split across columns, so ";" is
			// used instead.
			if (string.Equals(this._delimeter, numberDecimalSeparator))
				this._delimeter = ";";
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this._isDisposed)
			{
				if (disposing && this._StreamWriter != null)
				{
					try
					{
						this._StreamWriter.Flush();
						this._StreamWriter.Dispose();
					}
					catch (Exception ex)
					{
						Trace.TraceError(string.Concat(new string[]
						{
							"Error occurred while trying to save data to the file : ",
							this._fileName,
							".\r\n",
							(ex != null) ? ex.ToString() : null
						}));
					}
				}
				this._isDisposed = true;
			}
		}

		internal void CloseWriter()
		{
			if (!this._isDisposed && this._StreamWriter != null)
			{
				this._StreamWriter.Close();
				this._StreamWriter.Dispose();
				this._isDisposed = true;
			}
		}
	}
}
