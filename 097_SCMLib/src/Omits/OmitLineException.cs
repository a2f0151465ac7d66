/*
 * Wraps the parse failure of one omit-file line; Message combines that line with the inner
 * exception's message.
 */
using System;
using SCMLib.Properties;

namespace SCMLib.Omits
{
	public class OmitLineException : Exception
	{
		private string _line;

		public OmitLineException(string line, Exception innerException) : base(null, innerException)
		{
			_line = line;
		}

		public override string Message => Funcs.CurrentCultureFormatter(Resources.OmitLineParseError, _line,
			InnerException.Message);
	}
}
