/*
 * Turns an audit event into a dictionary of named string fields and reads the common ones from it:
 * event ID, success or failure, time, user, domain and source. SetParts fixes the order. The event
 * ID comes before SetKeys, because subclass SetKeys branches on it, and SetKeys comes before the
 * virtual InitUser and InitDomain that use its keys. Parse and ParseXml return a private keyless
 * subtype, which the copy constructor can turn into a specific event type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Events
{
	public abstract class ParsedEventBase : _ParsedEventBase
	{
		/// <summary>
		/// Static, so it switches which time field InitTime reads for every instance.
		/// </summary>
		private static bool useDotNetToCollectEventLogs;

		private Dictionary<string, string> parseDictionary = new Dictionary<string, string>();

		private EventType etValue;

		protected string user;

		protected string domain;

		protected abstract void SetKeys();

		public ParsedEventBase()
		{
		}

		public ParsedEventBase(ParsedEventBase peb)
		{
			// The fields are copied into a new dictionary, so changes to this event don't reach
			// peb's; EventId is set before SetKeys, which branches on it.
			SetParseDictionary(new Dictionary<string, string>(peb.strParts));
			EtValue = peb.EtValue;
			EventId = peb.EventId;
			Time = peb.Time;
			SetKeys();
			// user and domain are copied here, not reread; OaEvent's constructor then rereads them
			// with its own keys.
			user = peb.user;
			domain = peb.domain;
			EventSource = peb.EventSource;
		}

		public static bool UseDotNetToCollectEventLogs
		{
			get
			{
				return useDotNetToCollectEventLogs;
			}
			set
			{
				useDotNetToCollectEventLogs = value;
			}
		}

		protected Dictionary<string, string> strParts
		{
			get
			{
				return parseDictionary;
			}
		}

		private void SetParseDictionary(Dictionary<string, string> dictionary)
		{
			parseDictionary = dictionary;
		}

		public virtual void SetParts(Dictionary<string, string> strParts)
		{
			SetParseDictionary(new Dictionary<string, string>(strParts));
			InitEventId();
			InitEtValue();
			InitTime();
			SetKeys();
			InitUser();
			InitDomain();
			InitEventSource();
		}

		public override void SetLine(string line)
		{
			SetParts(AdevtParser.ParseAdevt(line));
		}

		public static ParsedEventBase Parse(string line)
		{
			PlainParsedEvent parsedEvent = new PlainParsedEvent();
			parsedEvent.SetLine(line);
			return parsedEvent;
		}

		/// <summary>
		/// Parses an event record's XML, as the event trace session's files hold it: the common
		/// fields go under the keys they are read by, each EventData value under its name.
		/// </summary>
		public static ParsedEventBase ParseXml(string xml)
		{
			XmlEventBase record = XmlEventBase.Parse(xml);
			var parts = new Dictionary<string, string>();
			XmlElement data = record.EventXml["Event"]["EventData"];
			if (data != null)
			{
				foreach (XmlNode node in data.ChildNodes)
				{
					XmlAttribute name = node.Attributes?["Name"];
					if (name != null)
						parts[name.Value] = Funcs.EscapeString(node.InnerText);
				}
			}
			// Written after the EventData values, so these common entries replace any data item of
			// the same name.
			parts[af.xh(-1183044922)] = record.EventId.ToString(CultureInfo.InvariantCulture);
			parts[af.xh(-1183044919)] = Funcs.EscapeString(record.EventSource);
			// The time goes in both forms InitTime can read, hex seconds since 1970 and the first
			// written-time format, so either setting of UseDotNetToCollectEventLogs finds it. For
			// example, 90 seconds past the epoch is written as "5A".
			parts[af.xh(-1183046311)] = ((long)(record.Time - new DateTime(1970, 1, 1)).TotalSeconds).ToString("X", CultureInfo.InvariantCulture);
			parts[af.xh(-1183044891)] = record.Time.ToString(TimeWrittenFormats[0], CultureInfo.InvariantCulture);
			PlainParsedEvent parsedEvent = new PlainParsedEvent();
			parsedEvent.SetParts(parts);
			return parsedEvent;
		}

		private void InitEventSource()
		{
			string value;
			if (strParts.TryGetValue(af.xh(-1183044919), out value))
			{
				EventSource = Funcs.UnescapeString(value);
			}
		}

		private void InitEventId()
		{
			string value;
			if (strParts.TryGetValue(af.xh(-1183044922), out value))
			{
				// A non-numeric value makes int.Parse throw FormatException; a missing key leaves
				// EventId unchanged.
				EventId = int.Parse(value);
			}
		}

		private void InitEtValue()
		{
			string value;
			if (strParts.TryGetValue(af.xh(-1183044897), out value))
			{
				// A value matching neither leaves EtValue as it was.
				if (value == af.xh(-1183044908))
				{
					EtValue = EventType.OfSuccess;
				}
				else if (value == af.xh(-1183044884))
				{
					EtValue = EventType.OfFailure;
				}
			}
		}

		public EventType EtValue
		{
			get
			{
				return etValue;
			}
			set
			{
				etValue = value;
			}
		}

		private void InitTime()
		{
			string value2;
			DateTime result;
			if (UseDotNetToCollectEventLogs)
			{
				if (strParts.TryGetValue(af.xh(-1183044891), out value2))
				{
					// AssumeUniversal reads a time without a zone as UTC, and ToUniversalTime
					// keeps the stored result in UTC.
					if (DateTime.TryParseExact(value2, _ParsedEventBase.TimeWrittenFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out result))
					{
						Time = result.ToUniversalTime();
					}
					else
					{
						Tracer.TraceInfo(Tracer.Level.Level50, af.xh(-1183044878) + value2);
					}
				}
				else
				{
					Tracer.TraceInfo(Tracer.Level.Level100, af.xh(-1183044959));
				}
				return;
			}
			string value3;
			if (strParts.TryGetValue(af.xh(-1183046311), out value3))
			{
				int result2;
				// The return value is ignored. On a failed parse result2 is 0, so Time becomes the
				// 1970 epoch; hex 3C gives 60 seconds past it.
				int.TryParse(value3, NumberStyles.AllowHexSpecifier, null, out result2);
				DateTime dateTime = new DateTime(1970, 1, 1);
				Time = dateTime.AddSeconds(result2);
			}
			else
			{
				Tracer.TraceInfo(Tracer.Level.Level100, af.xh(-1183046313));
			}
		}

		protected virtual void InitUser()
		{
			user = GetUserName();
		}

		public string User
		{
			get
			{
				return user;
			}
			set
			{
				user = value;
			}
		}

		protected virtual void InitDomain()
		{
			domain = GetDomain();
		}

		public string Domain
		{
			get
			{
				return domain;
			}
			set
			{
				domain = value;
			}
		}

		private string GetUserName()
		{
			string value = null;
			if (strParts.TryGetValue(af.xh(-1183046388), out value))
			{
				value = Funcs.UnescapeString(value);
				if (!string.IsNullOrEmpty(value))
				{
					// Splits "DOMAIN\name" into domain and name; with no backslash or more than
					// one, the whole unescaped value is used for both user and domain.
					string[] array = value.Split(new char[1] { '\\' });
					if (array.Length == 2)
					{
						value = array[1];
					}
				}
			}
			return value;
		}

		private string GetDomain()
		{
			string value = null;
			if (strParts.TryGetValue(af.xh(-1183046388), out value))
			{
				value = Funcs.UnescapeString(value);
				if (!string.IsNullOrEmpty(value))
				{
					string[] array = value.Split(new char[1] { '\\' });
					if (array.Length == 2)
					{
						value = array[0];
					}
				}
			}
			return value;
		}

		private sealed class PlainParsedEvent : ParsedEventBase
		{
			/// <summary>
			/// No keys, so only the common fields are read.
			/// </summary>
			protected override void SetKeys()
			{
			}
		}
	}
}
