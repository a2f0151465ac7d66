/*
 * Reads DNS audit event fields from the parsed string parts inherited from ParsedEventBase.
 * SetKeys maps each supported event ID to the strParts keys that hold the zone, record name, short
 * name, record type, data, TTL, setting name, parameter value and source address. Each property
 * then looks up its key and returns a default when the key was not mapped or is not present.
 * RecordName, DomainName and GetDomainPart further split FullRecordName against ZoneName. One
 * static DnsEventValidator is shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Security.AccessControl;
using SCMLib.DataCollecting.DNS_Api;
using SCMLib.DatabaseManagement;
using SCMLib.Streams;
using SCMLib.Streams.Util;
using SCMLib.TaskInfo;
using SCMLib.TaskInfo.Version3;
using Microsoft.Win32;
using SCMLib.EventAnalysis.Filters;
using EllaVan.Parsers;
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes
{
#region Event
    /// <summary>
    /// - Dns records parsing
    /// </summary>
    public partial class DnsEvent : ParsedEventBase
    {
        #region Data
        /// <summary>
        /// Each *Key field holds the strParts key for one value of the current event; SetKeys fills
        /// them per EventId, and any left null make the matching property return its default.
        /// </summary>
        private string reasonKey;
        private string recordNameKey;
        private string nameKey;
        private string zoneKey;
        private string dataKey;
        private string ttlKey;
        private string settingNameKey;
        private string parameterValueKey;
        private string fromIpKey;
        private string serverName;

        public DnsEvent(string server)
        {
            SetServerName(server);
        }

        /// <summary>
        /// Takes the already parsed event through the base constructor and only adds the server
        /// name.
        /// </summary>
        public DnsEvent(string server, ParsedEventBase peb)
            :base(peb)
        {
            SetServerName(server);
        }

        /// <summary>
        /// Shared by every DnsEvent and exposed through Validator, so an event ID and source can be
        /// checked before an instance is built.
        /// </summary>
        private static EventValidator validator = new DnsEventValidator();

        public static EventValidator Validator
        {
            get
            {
                return validator;
            }
        }
        #endregion

        #region KeyGetter
        /// <summary>
        /// Event IDs not listed keep every key null. IDs 519 and 520 set nameKey rather than
        /// recordNameKey, so for them FullRecordName is built from the short name plus the zone.
        /// </summary>
        protected override void SetKeys()
        {
            switch (EventId)
            {
                case 512:
                case 513:
                case 559:
                case 560:
                    this.zoneKey = "3";
                    break;
                case 514:
                    this.zoneKey = "3";
                    this.settingNameKey = "12";
                    break;
                case 515:
                    this.reasonKey = "3";
                    this.recordNameKey = "12";
                    this.ttlKey = "11";
                    this.dataKey = "22";
                    this.zoneKey = "26";
                    break;
                case 516:
                    this.reasonKey = "3";
                    this.recordNameKey = "12";
                    this.dataKey = "22";
                    this.zoneKey = "26";
                    break;
                case 518:
                    this.recordNameKey = "3";
                    this.zoneKey = "12";
                    break;
                case 519:
                case 520:
                    this.reasonKey = "3";
                    this.nameKey = "12";
                    this.ttlKey = "11";
                    this.dataKey = "22";
                    this.zoneKey = "26";
                    this.fromIpKey = "33";
                    break;
                case 537:
                    this.settingNameKey = "3";
                    break;
                case 541:
                    this.settingNameKey = "3";
                    break;
                case 557:
                    this.dataKey = "3";
                    break;
                case 567:
                    this.zoneKey = "3";
                    break;
                case 573:
                    this.recordNameKey = "3";
                    this.zoneKey = "11";
                    this.settingNameKey = "26";
                    break;
                case 561:
                case 562:
                case 563:
                    this.zoneKey = "3";
                    this.parameterValueKey = "12";
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Props
        /// <summary>
        /// Dns record type
        /// </summary>
		public DnsType DnsType
		{
			get
			{
				DnsType result = DnsType.None;
				if (!string.IsNullOrEmpty(reasonKey))
				{
					string str;

					if (strParts.TryGetValue(reasonKey, out str))
					{
						ushort rt;

						// The part must parse as an unsigned 16-bit number that is a defined
						// DnsType value; non-numeric text, a value outside 0–65535, or a number
						// with no enum member all give DnsType.None.
						if (ushort.TryParse(str, out rt) && Enum.IsDefined(typeof(DnsType), rt))
						{
							result = (DnsType)rt;
						}
					}
				}
				return result;
			}
		}

        /// <summary>
        /// Record name
        /// </summary>
		public string FullRecordName
		{
			get
			{
				string key = null;
				if (!string.IsNullOrEmpty(recordNameKey))
				{
					strParts.TryGetValue(recordNameKey, out key);
				}
				else
				{
					string part1, part2;

					// Only reached when recordNameKey is unmapped: joins the name and zone parts
					// with DnsConstants.SeparatorStr, and stays null if either key is unmapped or
					// absent.
					if (!string.IsNullOrEmpty(nameKey) && !string.IsNullOrEmpty(zoneKey)
						&& strParts.TryGetValue(nameKey, out part1) && strParts.TryGetValue(zoneKey, out part2))
					{
						key = part1 + DnsConstants.SeparatorStr + part2;
					}
				}

				if (key != null)
				{
					// Turns the string into bytes with the system default code page and decodes
					// those bytes as UTF-8; ShortRecordName applies the same conversion.
					var encbytes = System.Text.Encoding.Default.GetBytes(key);
					key = System.Text.Encoding.UTF8.GetString(encbytes);
				}
				return key;
			}
		}

        /// <summary>
        /// Short record name 
        /// </summary>
		public string ShortRecordName
		{
			get
			{
				string result = null;

				if (!string.IsNullOrEmpty(nameKey))
				{
					strParts.TryGetValue(nameKey, out result);
				}

				if (result != null)
				{
					var encbytes = System.Text.Encoding.Default.GetBytes(result);
					result = System.Text.Encoding.UTF8.GetString(encbytes);
				}
				return result;
			}
		}

		public string RecordName
		{
			get
			{
				var result = string.Empty;
				var name = FullRecordName;

				if (!string.IsNullOrEmpty(name))
				{
					bool flag = false;
					// Case-insensitive and taking the last occurrence, so the cut is made at the
					// final match of the zone text.
					int index = name.LastIndexOf(ZoneName, StringComparison.OrdinalIgnoreCase);

					if (index != -1)
					{
						name = name.Remove(index);
						flag = true;
					}

					if (!string.IsNullOrEmpty(GetDomainPart()))
					{
						index = name.LastIndexOf(GetDomainPart(), StringComparison.OrdinalIgnoreCase);

						if (!string.IsNullOrEmpty(name) && (index != -1))
						{
							name = name.Remove(index);
							flag = true;
						}
					}

					// Dots are trimmed only when a suffix was removed, because removing it leaves
					// the separator behind.
					if (flag)
					{
						result = name.TrimEnd(new char[] { '.' });
					}
					else
					{
						result = name;
					}
				}

				return result;
			}
		}

		private string GetDomainPart()
		{
			var result = string.Empty;
			if (DnsType == DnsType.PTR)
			{
				return result;
			}

			if (!string.IsNullOrEmpty(FullRecordName) && !string.IsNullOrEmpty(ZoneName))
			{
				// Here the zone must follow the separator, and this search is case-sensitive,
				// unlike the one in RecordName.
				int index = FullRecordName.LastIndexOf(DnsConstants.SeparatorStr + ZoneName);

				if (index != -1)
				{
					var rest = FullRecordName.Remove(index);
					index = rest.IndexOf(DnsConstants.SeparatorStr);
					if (index != -1)
					{
						result = rest.Substring(rest.IndexOf(DnsConstants.SeparatorStr) + 1);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reverses the label order of GetDomainPart, so "a.b" becomes "b.a"; the loop appends each
		/// label plus a dot, and the final dot is then removed.
		/// </summary>
		public string DomainName
		{
			get
			{
				var result = string.Empty;
				string name = GetDomainPart();
				if (!string.IsNullOrEmpty(name))
				{
					string[] parts = name.Split(new char[] { '.' });

					for (int i = parts.Length - 1; i >= 0; i--)
					{
						result = result + parts[i] + ".";
					}
					result = result.Remove(result.LastIndexOf("."));
				}
				return result;
			}
		}

		/// <summary>
		/// Empty when no zone key is mapped; if the key is mapped but missing from strParts,
		/// TryGetValue leaves null.
		/// </summary>
		public string ZoneName
		{
			get
			{
				string result = string.Empty;
				if (!string.IsNullOrEmpty(zoneKey))
				{
					strParts.TryGetValue(zoneKey, out result);
				}
				return result;
			}
		}

		public byte[] Data
		{
			get
			{
				byte[] bytes = new byte[0];
				if (!string.IsNullOrEmpty(dataKey))
				{
					string res = string.Empty;	
					if (strParts.TryGetValue(dataKey, out res))
					{
						switch (EventId)
						{
							case 515:
							case 516:
							case 519:
							case 520:
								// Only these four events carry record data as hex text, decoded
								// with SoapHexBinary.Parse; other events, or an unmapped or
								// missing key, yield an empty array.
								bytes = System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary.Parse(res).Value;
								break;
							default: break;
						}
					}
				}

				return bytes;
			}
		}

		public string FromIP
		{
			get
			{
				string value = null;
				// Only events 519 and 520 map fromIpKey, so for all others this is null.
				if (!string.IsNullOrEmpty(fromIpKey))
				{
					strParts.TryGetValue(fromIpKey, out value);
				}
				return value;
			}
		}

		public int Ttl
		{
			get
			{
				string s = string.Empty;
				// The result is -1 when no key is mapped or the part is missing; a present but
				// non-numeric part gives 0, because int.TryParse sets its output to zero on
				// failure.
				int value = -1;
				if (!string.IsNullOrEmpty(ttlKey))
				{
					if (strParts.TryGetValue(ttlKey,out s))
					{
					int.TryParse(s, out value);
					}
				}
				return value;
			}
		}

        public string ServerName
        {
            get
            {
                return serverName;
            }
        }

        private void SetServerName(string server)
        {
            this.serverName = server;
        }

		public string SettingName
		{
			get
			{
				string res = null;
				// Null when unmapped; mapped only for 514, 537, 541 and 573.
				if (!string.IsNullOrEmpty(settingNameKey))
				{
					strParts.TryGetValue(settingNameKey, out res);
				}
				return res;
			}
		}

		public string ParameterValue
		{
			get
			{
				string res = null;
				// Mapped only for 561, 562 and 563.
				if (!string.IsNullOrEmpty(parameterValueKey))
				{
					strParts.TryGetValue(parameterValueKey, out res);
				}
				return res;
			}
		}

        #endregion
    }
#endregion
}
