/*
 * Wraps a parse failure of one omit line, building its message from the line text and the inner
 * exception's message.
 */
using System;
using System.Ext;
using FSCRLib.Properties;
namespace FSCRLib.Omits
{
	public class OmitLineException : Exception
	{
		private string line;

		public override string Message => Funcs.CurrentCultureFormatter(Resources.OmitLineParseError, this.line, base.InnerException.Message);

		public OmitLineException(string line, Exception innerException)
			: base(null, innerException)
		{
			this.line = line;
		}
	}
}
