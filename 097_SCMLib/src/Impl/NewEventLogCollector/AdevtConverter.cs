/*
 * Turns Windows event log records into single ADEVT text lines appended to a caller-supplied
 * StringBuilder. GetConversionMethod looks up the log's registered collector type and returns
 * either the Nt or the Etw writer. Both writers emit a timestamp header, tagged "#X~" fields and
 * numbered "#Sxx~" property fields, then end with a newline. Free text goes through Filtering so
 * that separator characters cannot break the line layout. Account names come from resolving the
 * record's SID, and a failed lookup yields an empty name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Text;

namespace SCMLib.Impl.NewEventLogCollector
{
    /// <summary>
    ///  Provide functionality to convert event log record to ADEVT line
    /// </summary>
    public static class AdevtConverter
    {
        /// <summary>
        /// Get converted method depending of logName (forward or etw) 
        /// </summary>
        /// <param name="logName">name of eventLog</param>
        /// <returns>ADEVT convertion method</returns>
        public static Action<StringBuilder, EventRecord, ulong, DateTime> GetConversionMethod(string logName)
        {
            // A log must be registered in EventFilterHelper.LogCollectorTypes before it can be
            // converted, so an unknown name fails early with ArgumentException rather than later
            // with a missing-key error.
            if (!EventFilterHelper.LogCollectorTypes.ContainsKey(logName))
                throw new ArgumentException("Log " + logName + " is unknown. Use AddLogCollectorType method to register this log");

            switch (EventFilterHelper.LogCollectorTypes[logName])
            {
                case EventFilterHelper.LogCollectorType.Nt:
                    return ToAdevtNt;

                case EventFilterHelper.LogCollectorType.Etw:
                    return ToAdevtEtw;

                // Reached only for an enum value other than Nt or Etw.
                default:
                    throw new Exception("Invalid log collector type");
            }
        }
        
        
        /// <summary>
        /// Convert event log record to ADEVT line. Eventlog type is Forward ( Windows Event log )
        /// </summary>
        public static void ToAdevtNt(StringBuilder sb, EventRecord eventRecord, ulong recordId, DateTime timeCreatedUtc)
        {
            // Fields are "#Tag~value" pairs after the leading "T~" time, so '#' and '~' act as
            // separators inside the line.
            sb.Append("T~").Append(timeCreatedUtc.ToString("yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture));
            sb.Append("#U~").Append(ToMillisecondsTime64(timeCreatedUtc));
            // "X16" always yields at least 16 hex digits, so record id 255 prints as
            // "00000000000000FF".
            sb.Append("#X~").Append(recordId.ToString("X16"));
            sb.Append("#E~").Append(eventRecord.Id);
            // Unlike the Etw writer, the raw level is remapped by GetLevelCode, which also
            // consults the keyword bits.
            if (eventRecord.Level != null)
                sb.Append("#L~").Append(GetLevelCode(eventRecord.Level.Value, eventRecord.Keywords));
            if (eventRecord.Task != null)
                sb.Append("#K~").Append(eventRecord.Task);
            if (!string.IsNullOrEmpty(eventRecord.ProviderName))
                sb.Append("#P~").Append(eventRecord.ProviderName);
            if (!string.IsNullOrEmpty(eventRecord.MachineName))
                sb.Append("#M~").Append(eventRecord.MachineName);

            if (eventRecord.UserId != null)
            {
                sb.Append("#DU~").Append(eventRecord.UserId.Value);
                // The resolved account name is escaped, and it is empty when the SID cannot be
                // translated.
                sb.Append("#DI~").Append(Filtering(GetName(eventRecord.UserId)));
            }

            EventPropertiesStringBuilderCompatible(sb, eventRecord.Properties);

            // The newline closes the record, so each event occupies exactly one line.
            sb.Append(Environment.NewLine);
        }
        
        /// <summary>
        /// Convert event log record to ADEVT line. Eventlog type is Etw ( Event Trace )
        /// </summary>
        public static void ToAdevtEtw(StringBuilder sb, EventRecord eventRecord, ulong recordId, DateTime timeCreatedUtc)
        {
            sb.Append("T~").Append(timeCreatedUtc.ToString("yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture));
            sb.Append("#U~").Append(ToMillisecondsTime64(timeCreatedUtc));
            // "X8" is a minimum width: id 255 gives "000000FF", and ids above 0xFFFFFFFF still
            // print in full with more digits.
            sb.Append("#X~").Append(recordId.ToString("X8"));
            sb.Append("#E~").Append(eventRecord.Id);

            if (!string.IsNullOrEmpty(eventRecord.ProviderName))
                sb.Append("#P~").Append(Filtering(eventRecord.ProviderName));
            if (eventRecord.Qualifiers != null)
                sb.Append("#Q~").Append(eventRecord.Qualifiers);
            if (eventRecord.Level != null)
                sb.Append("#L~").Append(eventRecord.Level);
            if (eventRecord.Task != null)
                sb.Append("#K~").Append(eventRecord.Task);
            if (eventRecord.Opcode != null)
                sb.Append("#O~").Append(eventRecord.Opcode);
            if (eventRecord.Keywords != null)
                sb.Append("#D~").Append("0x" + eventRecord.Keywords.Value.ToString("X16"));
            if (eventRecord.ActivityId != null)
                sb.Append("#ID~").Append(eventRecord.ActivityId.Value);
            if (eventRecord.RelatedActivityId != null)
                sb.Append("#LID~").Append(eventRecord.RelatedActivityId.Value);
            if (eventRecord.Version != null)
                sb.Append("#V~").Append(eventRecord.Version.Value);
            if (!string.IsNullOrEmpty(eventRecord.MachineName))
                sb.Append("#M~").Append(eventRecord.MachineName);
            if (eventRecord.UserId != null)
            {
                sb.Append("#DU~").Append(eventRecord.UserId.Value);
                sb.Append("#DI~").Append(Filtering(GetName(eventRecord.UserId)));
            }

            EventPropertiesStringBuilderCompatible(sb, eventRecord.Properties);

            sb.Append(Environment.NewLine);

        }

        private static void EventPropertiesStringBuilderCompatible(StringBuilder sb, IList<EventProperty> eventProperties)
        {
            // The count comes first so a reader knows how many "#Sxx~" fields follow.
            sb.Append("#N~").Append(eventProperties.Count);

            // Indexes are 1-based and padded to two digits ("#S01~", "#S02~"). "00" is only a
            // minimum width, so a 100th property gets "#S100~".
            for (int i = 1; i <= eventProperties.Count; ++i)
            {
                sb.Append("#S").Append(i.ToString("00")).Append('~');
                SetPropertyFormatter(sb, eventProperties[i - 1].Value);
            }
        }

        private static void SetPropertyFormatter(StringBuilder sb, object value)
        {
            // Matching is on the exact runtime type, so enums and any unlisted types fall through
            // to the escaped ToString branch.
            Type type = value.GetType();
            if (type == typeof(long))
            {
                long val = (long)value;
                sb.Append("0x" + val.ToString("X16"));
            }
            else if (type == typeof(int))
            {
                int val = (int)value;
                // An int is widened to 16 digits of padding: 255 becomes "0x00000000000000FF". A
                // negative int keeps its 32-bit pattern, so -1 becomes "0x00000000FFFFFFFF".
                sb.Append("0x" + val.ToString("X16"));
            }
            else if (type == typeof(short))
            {
                sb.Append(value.ToString());
            }
            else if (type == typeof(ulong))
            {
                sb.Append(value.ToString());
            }
            else if (type == typeof(uint))
            {
                sb.Append(value.ToString());
            }
            else if (type == typeof(ushort))
            {
                sb.Append(value.ToString());
            }
            else if (type == typeof(byte))
            {
                sb.Append(value.ToString());
            }
            else if (type == typeof(System.Security.Principal.SecurityIdentifier))
            {
                sb.Append(value.ToString());
            }
            else if (type == typeof(Guid))
            {
                Guid val = (Guid)value;
                // "D" format with upper case gives hyphenated groups such as "0A1B2C3D-....".
                sb.Append(val.ToString("D").ToUpper());
            }
            else if (type == typeof(DateTime))
            {
                DateTime val = (DateTime)value;
                // Kind Local or Unspecified is treated as local time and shifted to UTC. The
                // output also carries six fractional digits, where the line header uses four.
                val = val.ToUniversalTime();
                sb.Append(val.ToString("yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (type == typeof(byte[]))
            {
                // Bytes become one unseparated hex string: {0x0A, 0xFF} gives "0AFF".
                sb.Append(BitConverter.ToString((byte[])value).Replace("-", string.Empty));
            }
            else
            {
                sb.Append(Filtering(value.ToString()));
            }
        }

        /// <summary>
        /// Escapes the line's separators with '^' as the escape mark. '^' itself doubles, '#'
        /// becomes "^H", '~' becomes "^T", and CR and LF become "^R" and "^N", so "a#b~c" becomes
        /// "a^Hb^Tc".
        /// </summary>
        private static string Filtering(string input)
        {
            int strLen = input.Length;
            var sb = new StringBuilder(strLen + 30);
            bool hasData = false;

            for (int i = 0; i < strLen; i++)
            {
                char ch = input[i];
                switch (ch)
                {
                    case '^':
                        sb.Append('^').Append('^');
                        hasData = true;
                        break;

                    case '#':
                        sb.Append('^').Append('H');
                        hasData = true;
                        break;

                    case '~':
                        sb.Append('^').Append('T');
                        hasData = true;
                        break;

                    case '\n':
                        sb.Append('^').Append('N');
                        hasData = true;
                        break;

                    case '\r':
                        sb.Append('^').Append('R');
                        hasData = true;
                        break;

                    default:
                        sb.Append(ch);
                        break;
                }
            }

            // When nothing needed escaping, the original string is returned and the builder's copy
            // is discarded.
            if (!hasData)
                return input;

            return sb.ToString();
        }
        
        /// <summary>
        /// Maps an event level to an ADEVT level code, defaulting to 4.
        /// </summary>
        private static byte GetLevelCode(byte kwType, long? keywords)
        {
            byte result = 4;
            if (kwType == 0)
            {
                // These bit checks apply only to level 0. Level 0 with bit 0x20000000000000 set
                // returns 8, and level 0 with bit 0x10000000000000 set returns 16. The first bit
                // is tested first, so it wins when both are set.
                if (keywords != null)
                {
                    if ((keywords & 0x20000000000000L) == 0x20000000000000L)
                        return 8;
                    if ((keywords & 0x10000000000000L) == 0x10000000000000L)
                        return 16;
                }
            }
            // Level 2 maps to 1, level 3 to 2, and level 4 stays 4. Every other level, including 0
            // without either bit, stays at the default 4.
            switch (kwType)
            {
                case 4:
                    result = 4;
                    break;
                case 2:
                    result = 1;
                    break;
                case 3:
                    result = 2;
                    break;
            }
            return result;
        }
        private static string GetName(System.Security.Principal.SecurityIdentifier userSid)
        {
            string result;
            try
            {
                // Translate throws when the SID cannot be mapped to an account. That exception is
                // traced, and the method returns an empty string instead of failing the whole
                // record.
                result = userSid.Translate(typeof(System.Security.Principal.NTAccount)).Value;
            }
            catch (Exception ex)
            {
                Tracer.TraceInfo(Tracer.Level.Level50, "Cannot get name by sid. " + ex.Message);
                result = string.Empty;
            }
            return result;
        }
        private static string GetDomainName(System.Security.Principal.SecurityIdentifier userSid)
        {
            string result;
            try
            {
                result = userSid.Translate(typeof(System.Security.Principal.NTAccount)).Value.Split(new char[]
                {
                    '\\'
                })[0];
            }
            catch (Exception ex)
            {
                Tracer.TraceInfo(Tracer.Level.Level50, "Cannot get domain name by sid. " + ex.Message);
                result = string.Empty;
            }
            return result;
        }
        private static string ToMillisecondsTime64(DateTime time)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            // Counts whole seconds, floored, since the Unix epoch and prints them as 16 hex
            // digits. For example, 1970-01-01 00:00:01.5 gives "0000000000000001". The subtraction
            // ignores DateTime.Kind, so the input is taken as already UTC. A time before 1970
            // gives a negative value, printed in two's complement, such as "FFFFFFFFFFFFFFFF" for
            // -1.
            return ((long)Math.Floor((time - dateTime).TotalSeconds)).ToString("X16");
        }
    }
}
