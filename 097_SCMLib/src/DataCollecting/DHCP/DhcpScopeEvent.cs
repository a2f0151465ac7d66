/*
 * Turns a parsed DHCP event into a scope event by reading its string parts into a scope name plus
 * five raw fields. The base class fills strParts, and InitScope and StoreEventData then read it,
 * once from the copy constructor and again after each SetLine. InitScope picks the part or parts
 * that make up the scope from the event ID. StoreEventData copies the computer part and four fixed
 * parts into properties. A single shared validator lists the accepted event IDs.
 */
using System;
using System.Linq;
using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.Events;

namespace SCMLib.DataCollecting.DHCP
{
    /// <summary>
    /// Scope, Computer and Value1 to Value4 have protected setters, so only this class and its
    /// subclasses assign them, through the two virtual steps below.
    /// </summary>
    internal class DhcpScopeEvent : ParsedEventBase
    {
        /// <summary>
        /// Static and assigned once, so every instance and the public Validator property share this
        /// one ScopeEventValidator.
        /// </summary>
        protected static EventValidator validator = new ScopeEventValidator();

        private string scope;

        public string Scope
        {
            get
            {
                return scope;
            }

            protected set
            {
                scope = value;
            }
        }

        private string computer;

        public string Computer
        {
            get
            {
                return computer;
            }

            protected set
            {
                computer = value;
            }
        }

        /// <summary>
        /// Value1 to Value4 hold, unchanged, the same four parts that InitScope combines for the
        /// scope.
        /// </summary>
        private string value1;

        public string Value1
        {
            get
            {
                return value1;
            }

            protected set
            {
                value1 = value;
            }
        }

        private string value2;

        public string Value2
        {
            get
            {
                return value2;
            }

            protected set
            {
                value2 = value;
            }
        }

        private string value3;

        public string Value3
        {
            get
            {
                return value3;
            }

            protected set
            {
                value3 = value;
            }
        }

        private string value4;

        public string Value4
        {
            get
            {
                return value4;
            }

            protected set
            {
                value4 = value;
            }
        }

        public static EventValidator Validator
        {
            get
            {
                return validator;
            }
        }

        /// <summary>
        /// Indexes strParts directly, unlike StoreEventData's TryGetValue, so it relies on the
        /// chosen parts being present for the event ID.
        /// </summary>
        protected virtual void InitScope()
        {
            int eventId = EventId;

            switch (eventId)
            {
                case 100:
                case 101:
                case 102:
                case 103:
                    // Joins the part also stored as Value2, then the af.xh(-1183019172) string,
                    // then the part stored as Value1.
                    Scope = Funcs.UnescapeString(strParts[af.xh(-1183000501)]) + af.xh(-1183019172) + Funcs.UnescapeString(strParts[af.xh(-1183000506)]);
                    break;
                case 94:
                case 104:
                case 106:
                case 107:
                case 108:
                case 109:
                case 110:
                case 111:
                case 112:
                case 113:
                case 114:
                case 115:
                case 116:
                case 119:
                case 120:
                case 145:
                case 147:
                case 148:
                case 149:
                case 150:
                case 151:
                case 152:
                case 153:
                case 154:
                case 155:
                case 156:
                case 169:
                    // Uses only the part also stored as Value2.
                    Scope = Funcs.UnescapeString(strParts[af.xh(-1183000501)]);
                    break;
                case 20221:
                case 20225:
                case 20228:
                case 20229:
                case 20235:
                case 20237:
                case 20315:
                    // Uses the part also stored as Value3.
                    Scope = Funcs.UnescapeString(strParts[af.xh(-1183002427)]);
                    break;
                case 20223:
                case 20231:
                case 20233:
                case 20239:
                    // Uses the part also stored as Value4.
                    Scope = Funcs.UnescapeString(strParts[af.xh(-1183002416)]);
                    break;
                case 105:
                case 117:
                case 118:
                case 121:
                case 122:
                case 123:
                case 124:
                case 125:
                case 126:
                case 127:
                case 128:
                case 160:
                case 161:
                case 163:
                case 166:
                case 167:
                case 170:
                case 20220:
                case 20222:
                case 20224:
                case 20226:
                case 20230:
                case 20232:
                case 20234:
                case 20236:
                case 20238:
                case 20241:
                case 20242:
                case 20245:
                case 20246:
                case 20247:
                case 20248:
                case 20249:
                case 20250:
                case 20311:
                case 20312:
                case 20313:
                case 20316:
                    // These IDs read no part; the scope is the same af.xh(-1183019172) string that
                    // separates the two parts for events 100 to 103.
                    Scope = af.xh(-1183019172);
                    break;
                // Covers every other ID, including the accepted IDs 70 to 93. For example, event
                // 80 gets the part stored as Value1.
                default:
                    Scope = Funcs.UnescapeString(strParts[af.xh(-1183000506)]);
                    break;
            }
        }

        protected virtual void StoreEventData()
        {
            string val;
            // The out argument is always assigned, so a missing part yields TryGetValue's failure
            // value and not the previous field's value.
            strParts.TryGetValue(af.xh(-1183002385), out val);
            Computer = Funcs.UnescapeString(val);
            strParts.TryGetValue(af.xh(-1183000506), out val);
            Value1 = Funcs.UnescapeString(val);
            strParts.TryGetValue(af.xh(-1183000501), out val);
            Value2 = Funcs.UnescapeString(val);
            strParts.TryGetValue(af.xh(-1183002427), out val);
            Value3 = Funcs.UnescapeString(val);
            strParts.TryGetValue(af.xh(-1183002416), out val);
            Value4 = Funcs.UnescapeString(val);
        }

        /// <summary>
        /// The scope event of an event already parsed: its parts copied, then the scope and the
        /// raw fields read as SetLine reads them.
        /// </summary>
        public DhcpScopeEvent(ParsedEventBase peb)
            : base(peb)
        {
            // Runs after base(peb) has copied the parts, so both steps read the copied data.
            InitScope();
            StoreEventData();
        }

        public override void SetLine(string line)
        {
            // Must come first so that strParts holds the new line's parts before the scope and
            // fields are read again.
            base.SetLine(line);

            InitScope();
            StoreEventData();
        }

        /// <summary>
        /// Empty override, so the base class's SetKeys work does nothing for this type.
        /// </summary>
        protected override void SetKeys()
        {
        }

        private sealed class ScopeEventValidator : EventValidator
        {
            public ScopeEventValidator()
            {
                // Clears the list first, so it holds only the IDs added below.
                ValidEvents.Clear();
                // Range(70, 102) yields 70 to 171 without 146. Range(20220, 31) yields 20220 to
                // 20250 without 20240. Range(20311, 6) yields 20311 to 20316 without 20314. That
                // makes 101 + 30 + 5 = 136 IDs.
                foreach (int eventId in Enumerable.Concat(Enumerable.Concat(Enumerable.Except(Enumerable.Range(70, 102), new[] { 146 }), Enumerable.Except(Enumerable.Range(20220, 31), new[] { 20240 })), Enumerable.Except(Enumerable.Range(20311, 6), new[] { 20314 })))
                {
                    // Each accepted ID is paired with the same af.xh(-1183002591) string.
                    ValidEvents.Add(new QualifiedEvent(eventId, af.xh(-1183002591)));
                }
            }
        }
    }
}
