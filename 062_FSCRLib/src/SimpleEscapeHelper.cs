namespace FSCRLib
{
	/// <summary>
	/// SimpleEscapeHelper class implements string escaping just through static method Funcs.EscapeString.
	/// </summary>
	internal class SimpleEscapeHelper : IEscapeHelper 
	{
		/// <summary>
		/// The method simply calls Funcs.EscapeString.
		/// </summary>
		/// <param name="str">
		/// The string to escape.
		/// </param>
		/// <returns>
		/// The escaped string.
		/// </returns>
		public string EscapeString( string str )
		{
			// The false argument is passed unchanged on every call, so this helper always escapes
			// the same way.
			return Funcs.EscapeString( str, false );
		}
	}
}
