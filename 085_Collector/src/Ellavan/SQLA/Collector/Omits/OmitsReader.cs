/*
 * Loads omit rules from a text file into OmitElement objects. ReadOmits takes the non-empty lines
 * not starting with # from the local path of the file, traces them, then parses each line by
 * position. A missing file yields an empty result rather than an error. Any exception is traced as
 * a warning and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.SQLA.Library;


namespace Ellavan.SQLA.Collector.Omits
{
	internal interface IOmitsReader
	{
		IEnumerable<OmitElement> ReadOmits();
	}
	public class OmitsReader : IOmitsReader
	{
		readonly string fileName;

		public OmitsReader(string fileName)
		{
			this.fileName = fileName;
		}

		public IEnumerable<OmitElement> ReadOmits()
		{
			try
			{
				// ToList runs the lazy reader once, so the file is read and closed before the
				// lines are traced and parsed.
				var lines = this.ReadOmitFile().ToList();
				var stringbuilder = new StringBuilder();
				foreach (var line in lines)
				{
					stringbuilder.Append(Environment.NewLine);
					stringbuilder.Append(line);
				}
				Trace.TraceInformation("Omits data: " + this.fileName + " Data read from file: " + stringbuilder.ToString());

				return this.ParseOmits(lines);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning($"Unable to load explicity omit file {this.fileName} : {ex}");
				throw;
			}
		}

		IEnumerable<string> ReadOmitFile()
		{
			string local = Funcs.GetLocalFilePath (this.fileName);
			// Without the file no lines are produced, so ParseOmits returns an empty list.
			if (File.Exists(local))
			{
				using (var sr = new StreamReader(local, Encoding.Default))
				{
					string line;
					while (!sr.EndOfStream)
					{
						line = sr.ReadLine();
						// Because comments and empty lines are filtered here, ParseOmitElement
						// does not return null for lines from this reader.
						if (!string.IsNullOrEmpty(line) && !line.StartsWith("#"))
							yield return line;
					}
				}
			}
		}

		private IEnumerable<OmitElement> ParseOmits(IEnumerable<string> content)
		{
			var omits = new List<OmitElement>();
			{
				foreach (var line in content)
				{
					var omitElement = this.ParseOmitElement(line);
					if (omitElement == null)
						continue;
					omits.Add(omitElement);
				}
				return omits;
			}
		}

		public OmitElement ParseOmitElement(string line)
		{
			if (!string.IsNullOrEmpty(line) && !line.StartsWith("#"))
			{
				var elements = line.Split(',');
				var omitElement = new OmitElement();

				// Fields past the sixth are ignored and missing ones stay null; values are not
				// trimmed, so spaces after commas remain. Example: "X,srv<-db,Login" gives MoName
				// X, Server srv, DatabaseName db, Event Login.
				for (int i = 0; i < Math.Min(elements.Length, 6); i++)
					switch (i)
					{
						case 0:
							omitElement.MoName = elements[i];
							break;
						case 1:
							// Empty parts are dropped, so "<-db" sets Server to db and leaves
							// DatabaseName null.
							var splitted = elements[i].Split(new string[] { "<-" }, StringSplitOptions.RemoveEmptyEntries);
							if (splitted.Length > 0) omitElement.Server = splitted[0];
							if (splitted.Length > 1) omitElement.DatabaseName = splitted[1];
							break;
						case 2:
							omitElement.Event = elements[i];
							break;
						case 3:
							omitElement.Account = elements[i];
							break;
						case 4:
							omitElement.Workstation = elements[i];
							break;
						case 5:
							omitElement.ApplicationName = elements[i];
							break;
					}
				return omitElement;
			}
			return null;
		}
	}
}
