/*
 * Supplies fixed syslog parsing settings for Isilon events: a timestamp offset of 0, a timestamp
 * format without a year, and two regular expressions that are built once on first access and then
 * reused.
 */
using System.Text.RegularExpressions;

namespace FSCRLib.Isilon
{
    class EventParseConfig : IsilonSyslogEvent.IParseConfig
    {
        private Regex _lineRegExp = null;
        private Regex _dataRegExp = null;

        public int TimeStampOffset
        {
            get
            {
                return 0;
            }
        }

        public string TimeStampFormat
        {
            get
            {
                return "MMM dd HH:mm:ss";
            }
        }

        public Regex LineRegExp
        {
            get
            {
                if (_lineRegExp == null)
                {
                    // Takes "<13>Jan  5 10:20:30 node1:audit[1234]: text" as time "Jan  5
                    // 10:20:30", hostname "node1", tag "audit", pid "1234" and message "text"; a
                    // space after the hostname leaves tag and pid empty.
                    _lineRegExp = new Regex("^<[^>]+>(?<time>...\\s*\\d+\\s\\d{2}:\\d{2}:\\d{2})\\s(?<hostname>[^ :\\[]+):?(?<tag>[^ :\\[]+)?[^ :\\[]*\\[?(?<pid>\\d{1,7})?\\]?:?\\s*(?<message>.*)$", RegexOptions.Compiled);
                }
                return _lineRegExp;
            }
        }

        public Regex LineDataRegExp
        {
            get
            {
                if (_dataRegExp == null)
                {
                    // The greedy junk group splits at the last "{" before the closing "}" at the
                    // end, so "prefix {x=1}" gives junk "prefix " and data "x=1".
                    _dataRegExp = new Regex("^(?<junk>.*)\\{(?<data>.+)\\}$", RegexOptions.Compiled);
                }
                return _dataRegExp;
            }
        }
    }
}
