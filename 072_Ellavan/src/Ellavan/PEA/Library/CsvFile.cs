using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Ellavan.PEA.Library
{
    /// <summary>
    /// Csv File class
    /// </summary>
    public class CsvFile: IDisposable
    {
        /// <summary>
        /// csv file
        /// </summary>
        private StreamWriter sfile;

        /// <summary>
        /// file name
        /// </summary>
        private string fileName = string.Empty;

        /// <summary>
        /// writer is closed flag
        /// </summary>
        private bool wasClosed;

        /// <summary>
        /// delimetr char
        /// </summary>
        private string delimetr = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        /// <summary>
        /// new string flag
        /// </summary>
        private bool newStringFlag = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvFile"/> class.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        public CsvFile( string outputFile )
        {
            fileName = outputFile;
            // The delimiter is fixed before the file is opened, and all values use it.
            this.ReplaceWrongDelimeter();
            // An existing file at the path is deleted, so each report starts from an empty file.
            deleteExistFiles();
            sfile = new StreamWriter( outputFile );
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        /// <summary>
        /// Appends the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void AppendValue( string value )
        {
            if ( this.wasClosed )
                throw new ObjectDisposedException(this.ToString());


            // The first value on a line gets no delimiter before it. Every later value is preceded
            // by one.
            if ( this.newStringFlag )
            {
                this.newStringFlag = false;
            }
            else
            {
                this.sfile.Write( delimetr );
            }

            // A value holding the delimiter, a quote or a newline is quoted, and inner quotes are
            // doubled. For example, a"b becomes "a""b".
            if(value.Contains(delimetr) || value.Contains("\"") || value.Contains(Environment.NewLine))
            {
                value = value.Replace( "\"", "\"\"" );
                value = "\"" + value + "\"";
            }

            this.sfile.Write( value );
        }

        /// <summary>
        /// Inserts the new line.
        /// </summary>
        public void InsertNewLine()
        {
            if ( this.wasClosed )
                throw new ObjectDisposedException(this.ToString());

            this.sfile.Write( Environment.NewLine );
            // The flag is reset, so the next value starts a line without a delimiter.
            this.newStringFlag = true;
        }

        /// <summary>
        /// Closes the writer.
        /// </summary>
        internal void CloseWriter()
        {
            if ( !this.wasClosed )
            {
                if ( this.sfile != null )
                {
                    // Once closed, AppendValue and InsertNewLine throw ObjectDisposedException.
                    this.sfile.Close();                 
                    this.sfile.Dispose();
                    this.wasClosed = true;
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        #endregion

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose( bool disposing )
        {
            if ( !this.wasClosed )
            {
                if ( disposing )
                {
                    if ( this.sfile != null )
                    {
                        try
                        {
                            // Flush errors are traced and not thrown, so Dispose never fails on
                            // closing the file.
                            this.sfile.Flush();
                            this.sfile.Dispose();
                        }
                        catch (Exception e)
                        {
                            string traceStr = "Error on closing the file " + this.fileName +
                                              ". Previous error triggered exception: " + e;
                            Trace.TraceError(traceStr);
                        }
                    }
                }
            }

            // The flag is set even when disposing is false, so later writes throw.
            this.wasClosed = true;
        }

        /// <summary>
        /// Deletes the exists files.
        /// </summary>
        private void deleteExistFiles()
        {
            if ( File.Exists( this.fileName ) )
            {
                Trace.TraceError( String.Format(@"File {0} already exists. Will be deleted.", this.fileName));
                File.Delete( this.fileName );
            }
        }

        /// <summary>
        /// Replaces the wrong delimeter.
        /// </summary>
        private void ReplaceWrongDelimeter()
        {
            // When the list separator equals the decimal separator, as in some locales, a comma is
            // used instead so numbers do not split fields.
            if ( delimetr.Equals( CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator ) )
                this.delimetr = @",";
        }
    }
}
