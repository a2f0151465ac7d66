/*
 * Decides which collected errors are new since earlier runs and renders them as report text. The
 * constructor loads previously reported errors from an XML file. Callers Add errors, then
 * GetNewErrors filters them against that history and saves it back. RenderErrors turns the result
 * into messages plus an HTML table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

using PrivaLio;

namespace EventCommonLib.ErrorProcessing
{
	public class ErrorManager
	{
		private readonly string _lastErrorsPath;
		private readonly List<Error> _errors = new List<Error>();
		private readonly List<Error> _lastErrors = new List<Error>();

		public ErrorManager(String path, TimeSpan time_to_report)
		{
			_lastErrorsPath = path;
			if (!File.Exists(_lastErrorsPath))
				return;

			try
			{
				String prevStr = XmlUtility.ReadFromFile(path);
				_lastErrors = XmlUtility.XmlStr2Obj<List<Error>>(prevStr);
			}
			catch (Exception)
			{
				// On failure the history stays empty, so every current error will count as new.
				Trace.TraceWarning("Errors cache is corrupted.");
			}

			//disable reporting those errors whose time has not come yet
			for (int i = _lastErrors.Count - 1; i > -1; i--)
			{
				// An entry from an earlier day is dropped only once today's time reaches
				// time_to_report. With 09:00, yesterday's error stays suppressed at 08:00 and is
				// removed at 10:00, so it can be reported again.
				if (_lastErrors[i].DateTime.Date != DateTime.Now.Date)
				{
					if (DateTime.Now.TimeOfDay >= time_to_report)
						_lastErrors.Remove(_lastErrors[i]);
				}
			}
		}

		private String RenderError(String str)
		{
			return String.Format(Loc.Message, str);
		}

		public void Add(Error error)
		{
			_errors.Add(error);
		}

		public void AddRange(IEnumerable<Error> errors)
		{
			_errors.AddRange(errors);
		}

		public List<Error> GetNewErrors()
		{
			Error e;

			var result = new List<Error>();
			foreach (Error err in _errors)
			{
				e = err;

				var exists = false;

				foreach (Error existingErr in _lastErrors)
				{
					if (!existingErr.Equals(e))
						continue;

					exists = true;
					break;
				}

				if (!exists)
					result.Add(e);
			}

			// History is extended only after the loop, so two equal errors in one batch are both
			// returned. A later call returns nothing for errors already seen, and _errors is never
			// cleared.
			_lastErrors.AddRange(result);

			XmlUtility.WriteToFile(XmlUtility.Obj2XmlStr(_lastErrors), _lastErrorsPath);

			return result;
		}

		public String RenderErrors(List<Error> errors)
		{
			var sb = new StringBuilder();

			var strHalf = new List<CollectorError>();

			foreach (Error error in errors)
			{
				var ce = error as CollectorError;
				if (ce == null)
				{
					var message = RenderError(error.Message);
					sb.Append(message);
					sb.Append(Loc.EmptyString);
					continue;
				}

				strHalf.Add(ce);
			}

			// Other errors were written first as formatted lines, whatever their input order.
			// Collector errors follow in one table whose rows alternate light and dark cell
			// classes.
			if (strHalf.Count > 0)
			{
				sb.Append(Loc.ErrorsMessage);
				sb.Append(Loc.EmptyString);
				sb.Append(ReportMarkup.ErrorsTableStart());
			
				bool lightRow = true;

				foreach (CollectorError e in strHalf)
				{
					String tdClass = "<td class = \"" + (lightRow ? "light" : "dark") + "\">";

					sb.Append("<tr>" );
					sb.Append(tdClass);
					// Spaces become &nbsp; to keep the timestamp on one line. An empty event log
					// gets &nbsp; so its cell is not blank.
					sb.Append(e.DateTime.ToString().Replace(" ", "&nbsp;"));
					sb.Append("</td>");

					sb.Append(tdClass);
					sb.Append(e.Server);
					sb.Append("</td>");

					sb.Append(tdClass);
					sb.Append(String.IsNullOrEmpty(e.EventLog) ? "&nbsp;" : e.EventLog);
					sb.Append("</td>");

					sb.Append(tdClass);
					sb.Append(e.Message);
					sb.Append("</td>");

					sb.Append("</tr>");

					lightRow = !lightRow;
				}
					
				sb.Append(ReportMarkup.ErrorsTableEnd());
				sb.Append(Loc.EmptyString);
			}
			return sb.ToString();
		}
	}
}
