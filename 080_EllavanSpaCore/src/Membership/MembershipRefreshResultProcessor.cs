/*
 * Turns the error list from a membership refresh into readable lines for the event log. Every
 * error is traced, but only errors in a fixed set of critical groups are formatted, logged as
 * errors and returned. Formatting collapses repeated lines in the exception message before placing
 * it into a resource format string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Common.Logging;
using MembershipTracker.ErrorCollector;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core.Membership
{
	internal class MembershipRefreshResultProcessor
	{
		/// <summary>
		/// The returned collection is empty when no error belongs to a critical group; the caller
		/// then writes no event.
		/// </summary>
		public ICollection<string> ProcessErrors(IList<RefreshInfo> errors, ILog log)
		{
			var errorLines = new List<string>();

			foreach(var error in errors)
			{
				log.TraceFormat(CultureInfo.InvariantCulture, "Refresh error {0}", error.Exception.Message);

				if(!IsContainsCriticalError(error))
					continue;

				var line = FormatError(error);
				log.ErrorFormat(CultureInfo.InvariantCulture, "Cannot process membership refresh error: {0}", line);
				errorLines.Add(line);
			}

			return errorLines;
		}

		public static bool IsContainsCriticalError(RefreshInfo refreshInfo)
		{
			return IsCriticalErrorGroup(refreshInfo.Group);
		}

		public static string FormatError(RefreshInfo error)
		{
			// Duplicates are merged first on Environment.NewLine and then on bare "\n", so
			// messages using either line ending are collapsed.
			return string.Format(CultureInfo.InvariantCulture, Resources.MembershipErrorRefresh, MergeRepeats(MergeRepeats(error.Exception.Message, Environment.NewLine), "\n"));
		}

		/// <summary>
		/// Any group not listed here counts as non-critical and is only traced.
		/// </summary>
		private static bool IsCriticalErrorGroup(RefreshInfoGroup group)
		{
			return group == RefreshInfoGroup.Slave ||
				group == RefreshInfoGroup.Master ||
				group == RefreshInfoGroup.InvalidRoot ||
				group == RefreshInfoGroup.Common || group == RefreshInfoGroup.OUsContainer || group == RefreshInfoGroup.Unknown || group == RefreshInfoGroup.Connection
				;
		}

		/// <summary>
		/// Keeps the first copy of each part in its original order and drops empty parts. For
		/// example, "A\nB\nA\n\nB" with separator "\n" becomes "A\nB".
		/// </summary>
		private static string MergeRepeats(string message, string separator)
		{
			var messageBuilder = new StringBuilder();
			var parts = message.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
			var addedLines = new HashSet<string>();

			foreach (var part in parts)
			{
				if(addedLines.Contains(part))
					continue;

				addedLines.Add(part);
				if(messageBuilder.Length > 0)
					messageBuilder.Append(separator);
				messageBuilder.Append(part);
			}
			return messageBuilder.ToString();
		}
	}
}
