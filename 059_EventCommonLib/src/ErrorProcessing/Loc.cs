using System;

namespace EventCommonLib.ErrorProcessing
{
	/// <summary>
	/// The texts ErrorManager puts around the errors it renders into the summary mail.
	/// </summary>
	internal static class Loc
	{
		/// <summary>One plain error; {0} is its message.</summary>
		internal static String Message
		{
			get { return "{0}"; }
		}

		internal static String EmptyString
		{
			get { return "<br/>"; }
		}

		/// <summary>The line above the table of collector errors.</summary>
		internal static String ErrorsMessage
		{
			get { return "The following errors occurred during data collection:"; }
		}
	}
}
