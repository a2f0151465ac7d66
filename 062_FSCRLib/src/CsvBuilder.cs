/*
 * Writes rows of text values to a stream as delimiter-separated text. Values are appended one at a
 * time, and InsertNewLine ends each row. The StreamWriter and the delimiter are created on the
 * first of these calls, from the culture and encoding given to the constructor. Dispose releases
 * the writer.
 */
using System;
using System.Data.Common;
using System.Text;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using FSCRLib.Properties;
using Ellavan.Utils;
using FSCRLib;

namespace FSCRLib
{
    public class CsvBuilder : IDisposable
    {
        public CsvBuilder(Stream output, CultureInfo culture, System.Text.Encoding encoding)
        {
            this.output = output;
            this.culture = culture;
            this.encoding = encoding;
        }
        /// <summary>
        /// Until the first AppendValue or InsertNewLine, this returns the current culture's list
        /// separator from the field initializer, not the separator of the constructor's culture.
        /// </summary>
        public string Delimeter
        {
            get { return this.delimeter; }
        }
        public CultureInfo Culture
        {
            get { return this.culture; }
        }
        public System.Text.Encoding Encoding
        {
            get { return this.encoding; }
        }
        /// <summary>
        /// Counts InsertNewLine calls, so a last row with no line break after it is not counted.
        /// </summary>
        public int LineCount
        {
            get { return this.lineCount; }
        }
        void EnsureInitialized()
        {
            if (!this.initialized)
            {
                this.writer = new StreamWriter(this.output, this.encoding);

                InitializeDelimeter();
                this.initialized = true;
            }
        }
        /// <summary>
        /// Example: if a culture's list separator and decimal separator are both ",", the delimiter
        /// becomes ";", so numbers such as 1,5 stay in one field.
        /// </summary>
        void InitializeDelimeter()
        {
            this.delimeter = this.culture.TextInfo.ListSeparator;

            if (string.Equals(this.delimeter, this.culture.NumberFormat.NumberDecimalSeparator))
            {
                this.delimeter = string.Empty + ';';
            }
        }
        public void AppendValue(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            EnsureInitialized();
            if (this.isLineStart)
            {
                this.isLineStart = false;
            }
            else
            {
                this.writer.Write(this.delimeter);
            }
            // Quotes are doubled first and the value is wrapped second. With ";" as the delimiter,
            // a;"b becomes "a;""b". The value a"b has no delimiter or line break, so it is written
            // as a""b without wrapping quotes.
            if (value.Contains("\""))
            {
                value = value.Replace("\"", "\"\"");
            }
            if (value.Contains(this.delimeter) || value.IndexOfAny(new[] { '\r', '\n' }) != -1)
            {
                value = "\"" + value + "\"";
            }
            this.writer.Write(value);
        }

        public void InsertNewLine()
        {
            EnsureInitialized();
            this.writer.Write(Environment.NewLine);
            this.isLineStart = true;
            this.lineCount++;
        }
        /// <summary>
        /// The writer exists only after the first value or line break, so Flush needs one of those
        /// calls first.
        /// </summary>
        public void Flush()
        {
            this.writer.Flush();
        }
		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Disposing the StreamWriter also closes the output stream. If nothing was ever written,
		/// no writer exists and the stream is left open.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
        	{
				if (this.writer != null)
				{
					this.writer.Dispose();
				}
			}
        }
		#endregion
	    bool isLineStart = true;
        string delimeter = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        CultureInfo culture = CultureInfo.CurrentCulture;
        System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        StreamWriter writer;
        Stream output;
        int lineCount;
		bool initialized;
    }
}
