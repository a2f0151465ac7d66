/*
 * Extends EventLogRecord with fields read from a serialized record string, and with message
 * expansion. Parse splits the string into "name~value" items joined by "#", decodes each value and
 * stores it in the matching field, collecting every "%%"-named value into Strings in arrival
 * order. CreateFullDescription then replaces "%n" tokens in a message template with those
 * collected strings. InternalConvertMeaning reconciles Level, EventType, Type and Keywords,
 * filling in whichever can be derived from the rest.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace LogonSessionManagement.Events
{
	public class NewEventLogRecord : EventLogRecord
	{
		/// <summary>
		/// The flag values double as the ushort EventType codes compared in InternalConvertMeaning,
		/// e.g. AuditSuccess is 8 and AuditFaulire is 16.
		/// </summary>
		[Serializable]
		[Flags()]
		public enum EventTypeList
		{
			None = 0,
			Error = 1,
			Warning = 2,
			Information = 4,
			AuditSuccess = 8,
			AuditFaulire = 16,
			Critical = 32,
			Verbose = 64,
		}

		/// <summary>
		/// Numeric form of Keywords, which Parse sets only when the text starts with "0x".
		/// </summary>
		public ulong HKeywords = 0;
		public int ThreadID = 0;
		public int VersionID = 0;
		public int ProcessID = 0;
		public int Qualifiers = 0;
		public int OpCode = 0;
		public ushort Level = 0;
		public NewEventLogRecord.EventTypeList Type = NewEventLogRecord.EventTypeList.None;
		
		/// <summary>
		/// Each string constant is the text InternalConvertMeaning builds as "0x" plus
		/// ToString("X") of the ulong, e.g. 0x0010000000000000 gives "0x10000000000000".
		/// </summary>
		public const ulong kwAuditFailure = 0x0010000000000000;
		public const string kwAuditFailureStr = "0x10000000000000";
		public const ulong kwAuditSuccess = 0x0020000000000000;
		public const string kwAuditSuccessStr = "0x20000000000000";
		public string Keywords = String.Empty;
		/// <summary>
		/// Keeps the construction time unless a DTGenerated item parses.
		/// </summary>
		public DateTime evtDate = DateTime.Now;
		public string ActivityID = String.Empty;
		public uint VersionMajor = 0;
		public uint VersionMinor = 0;
		public string LongCompName = String.Empty;
		public string RelatedActivityID = String.Empty;
		public string ProviderGuid = String.Empty;
		public string Channel = String.Empty;
		public string FullDescription = String.Empty;
		public uint OSType = 1;
		public string FullName = String.Empty;
		public string Domain = String.Empty;
		

		public NewEventLogRecord()
			: base()
		{
		}

		/// <summary>
		/// Each "%n" match with 1 ≤ n ≤ Strings.Count takes the text of descr up to and including
		/// the first remaining copy of that token, appends it with the token replaced by
		/// Strings[n-1], and cuts that prefix off descr; the leftover is appended at the end.
		/// Example: "User %1 on %2" with Strings ["alice","pc"] gives "User alice on pc". Tokens
		/// out of range, such as "%0", stay as written.
		/// </summary>
		public void CreateFullDescription(string descr)
		{
			try
			{
				Match m = default(Match);
				StringBuilder sb = new StringBuilder(descr.Length);

                // The pattern takes exactly one digit, so "%12" is handled as "%1" followed by a
                // literal "2".
                foreach (Match match in Regex.Matches(descr, @"(\%\d)", RegexOptions.IgnoreCase))
                {
                    m = match;
                    if(!m.Success) continue;

                    string mVal = m.Groups[0].Value.Substring(1, m.Groups[0].Value.Length - 1);
                    string strNum = mVal;

                    int num;

                    if (!int.TryParse(strNum, out num)) continue;

                    if ((num - 1) < this.Strings.Count && num >= 1)
                    {
                        string curStr = this.Strings[num - 1];
                        int i = (int)GetIntArrIndex(num);
                        string curIStr = string.Empty;

                        if (curStr.Contains("Unknown") && i < this.Strings.Count)
                        {
                            curIStr = this.Strings[i];
                        }

                        // The search runs on the shortened descr, so text already consumed cannot
                        // be matched again and replacements keep their order.
                        int index = descr.IndexOf(m.Groups[0].Value);

                        if (index != -1)
                        {
                            strNum = descr.Substring(0, index + m.Groups[0].Value.Length);
                            sb.Append(strNum.Replace(m.Groups[0].Value, this.Strings[num - 1]));
                            descr = descr.Remove(0, index + m.Groups[0].Value.Length);
                        }
                    }
                }
				sb.Append(descr);
				FullDescription = sb.ToString();
			}
			catch (System.Exception ex)
			{
				// On any exception FullDescription becomes descr as it stands at that moment, and
				// the error is traced.
				FullDescription = descr;
				System.Diagnostics.Trace.WriteLine("Exception :evntLogRecord.CreateFullDescription", ex.ToString());
			}
		}

		/// <summary>
		/// Returns Strings.Count / 2 + num - 1, an index into the second half of Strings; with 6
		/// strings and num 2 it is 3 + 2 - 1 = 4.
		/// </summary>
		private int GetIntArrIndex(int num)
		{
			int baseIndex = this.Strings.Count / 2;
			int n = num;
			int index = ((baseIndex + n) - 1);
			return index;
		}

		/// <summary>
		/// Items are split on "#" with empty ones dropped; each must hold a '~', and anything after
		/// a second '~' is ignored. The value is decoded before its name picks the target field,
		/// and unknown names without a "%%" prefix are ignored.
		/// </summary>
		public static NewEventLogRecord Parse(string record)
		{
			string format = string.Empty;
			string[] evPars;

			NewEventLogRecord result = new NewEventLogRecord();
			string[] evRec = record.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var item in evRec)
			{
				evPars = item.Split(new char[] { '~' });
				evPars[1] = FieldValueDecoder.Decode(evPars[1]);
				switch (evPars[0])
                {
                    case "DTGenerated":
	                    {

		                    // Any parse error is swallowed, leaving evtDate at its default.
		                    try
		                    {
			                    result.evtDate = DateTime.ParseExact(evPars[1].Substring(0, format.Length),
			                                                         format, CultureInfo.InvariantCulture);
		                    }
		                    catch { }
		                    break;
	                    }
                    case "TimeWritten":
						{
							// Read as hex and copied into TimeGenereted as well.
							uint.TryParse(evPars[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out result.TimeWritten);
							result.TimeGenereted = result.TimeWritten;
							break;
						}
                    case "RecordNumber":
						{
							int.TryParse(evPars[1], NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result.RecordNumber);
							break;
						}
                    case "EventID":
						// Here and in the other TryParse cases a failed parse writes 0 into the
						// target field.
						uint.TryParse(evPars[1], out result.EventID);
						break;
                    case "EventSource":
						result.EventSource = evPars[1];
						break;
                    case "ProviderGuid":
						result.ProviderGuid = evPars[1];
						break;
                    // The "Level" item fills EventType, while the "Severity" item below fills
                    // Level.
                    case "Level":
						ushort.TryParse(evPars[1], out result.EventType);
						break;
                    case "Severity":
						ushort.TryParse(evPars[1], out result.Level);
						break;
                    case "OpCode":
						int.TryParse(evPars[1], out result.OpCode);
						break;
                    case "Keywords":
						// The raw text is always kept; only a "0x" prefix triggers the hex parse,
						// e.g. "0x20000000000000" gives HKeywords equal to kwAuditSuccess.
						result.Keywords = evPars[1];
						if (evPars[1].Substring(0, 2) == "0x")
							ulong.TryParse(evPars[1].Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out result.HKeywords);
						break;
                    case "ProcessId":
						int.TryParse(evPars[1], out result.ProcessID);
						break;
                    case "ThreadId":
						int.TryParse(evPars[1], out result.ThreadID);
						break;
                    case "Channel":
						result.Channel = evPars[1];
						break;
                    case "Qualifiers":
						int.TryParse(evPars[1], out result.Qualifiers);
						break;
                    case "Version":
						int.TryParse(evPars[1], out result.VersionID);
						break;
                    case "ComputerName":
						result.Computer = evPars[1];
						break;
                    case "LongComputerName":
						result.LongCompName = evPars[1];
						break;
                    case "UserId":
						result.Sid = evPars[1];
						break;
                    case "UserName":
						string[] parts = evPars[1].Split(new char[] { '\\' });
						
						if (parts.Length == 1) result.UserName = parts[0];
						else if (parts.Length == 2)
						{
							result.UserDomain = parts[0];
							result.UserName = parts[1];
						}
						break;
                    case "Category":
						ushort.TryParse(evPars[1], out result.EventCategory);
						break;
                    case "VersionMinor":
						uint.TryParse(evPars[1], out result.VersionMinor);
						break;
                    case "VersionMajor":
						uint.TryParse(evPars[1], out result.VersionMajor);
						break;
                    case "OSType":
						uint.TryParse(evPars[1], out result.OSType);
						break;
                    case "Domain":
						result.Domain = evPars[1];
						break;
                    case "FullName":
						result.FullName = evPars[1];
						break;
					default:
						// "%%"-named values are appended in the order they arrive, and that order
						// is what "%1", "%2" index in CreateFullDescription.
						if (evPars[0].Substring(0, 2) == "%%")
							result.Strings.Add(evPars[1]);
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// A Level of 0 is derived from EventType, while Levels 1 to 5 overwrite Type and
		/// EventType; afterwards the audit keywords and EventType are matched to each other.
		/// </summary>
		private static void InternalConvertMeaning(NewEventLogRecord n)
		{
			switch (n.Level)
			{
				// Example: EventType 8 with Level 0 gives Level 4, and the keyword step then sets
				// Keywords to "0x20000000000000". Type is left unchanged in this branch.
				case 0:
					switch (n.EventType)
					{
						case (ushort)EventTypeList.AuditFaulire:
							n.Level = 4;
							break;
						case (ushort)EventTypeList.AuditSuccess:
							n.Level = 4;
							break;
						case (ushort)EventTypeList.Error:
							n.Level = 2;
							break;
						case (ushort)EventTypeList.Warning:
							n.Level = 3;
							break;
						case (ushort)EventTypeList.Information:
							n.Level = 4;
							break;
					}
					break;
				// Levels 1 and 2 both give EventType 1, and Levels 4 and 5 both give 4, so only
				// Type tells them apart.
				case 1:
					n.Type = EventTypeList.Critical;
					n.EventType = 1;
					break;
				case 2:
					n.Type = EventTypeList.Error;
					n.EventType = 1;
					break;
				case 3:
					n.Type = EventTypeList.Warning;
					n.EventType = 2;
					break;
				case 4:
	                n.Type = EventTypeList.Information;
	                n.EventType = 4;
					break;
                case 5:
	                n.Type = EventTypeList.Verbose;
	                n.EventType = 4;
					break;
			}

			// The Level switch runs first, and a Level from 1 to 5 has already set EventType to 1,
			// 2 or 4, so this branch and the next apply only when Level was 0 or above 5.
			if (n.EventType == (ushort)EventTypeList.AuditSuccess && String.IsNullOrEmpty(n.Keywords))
			{
				n.Keywords = "0x" + NewEventLogRecord.kwAuditSuccess.ToString("X");
			}
			else if (n.EventType == (ushort)EventTypeList.AuditFaulire && String.IsNullOrEmpty(n.Keywords))
			{
				n.Keywords = "0x" + NewEventLogRecord.kwAuditFailure.ToString("X");
			}
			else if (n.Keywords.Equals("0x" + NewEventLogRecord.kwAuditFailure.ToString("X")))
			{
				n.EventType = (ushort)NewEventLogRecord.EventTypeList.AuditFaulire;
			}
			else if (n.Keywords.Equals("0x" + NewEventLogRecord.kwAuditSuccess.ToString("X")))
			{
				n.EventType = (ushort)NewEventLogRecord.EventTypeList.AuditSuccess;
			}
		}
	}
}
