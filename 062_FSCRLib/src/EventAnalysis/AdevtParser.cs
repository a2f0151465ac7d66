/*
 * Converts audit event text into values: a separator-delimited list of access-right labels becomes
 * an integer bit mask of AccessMask flags, and a '#' and '~' encoded string becomes a key/value
 * dictionary. The NetApp, C-Mode and Celerra entry points differ only in the separator they pass
 * to the shared parser. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using FSCRLib.UFunctions;

namespace FSCRLib.EventAnalysis
{
    static class AdevtParser
    {
        const string CEventFileAccessRightsSeparator = @" | ";
        /// <summary>
        /// Lacks the trailing space of the default separator, so split tokens can keep a leading
        /// space; the parser's trim step handles that.
        /// </summary>
        const string CEventFileAccessRightsSeparatorNetAppCMode = @" |";

        internal static int ParseFileAccess(string adevt)
        {
            return ParseFileAccess(adevt, CEventFileAccessRightsSeparator);
        }

        /// <summary>
        /// A null adevt throws from Split; an empty string yields AccessMask.NoRights cast to int.
        /// </summary>
        internal static int ParseFileAccess(string adevt, string separator)
        {
            AccessMask Rights = AccessMask.NoRights;

            // StringSplitOptions.None keeps empty tokens, but they match no label and add no bits.
            foreach (string lnd in adevt.Split(new string[] { separator }, StringSplitOptions.None))
            {

                string ln = Funcs.TrimEmptyChars(lnd);
                // Labels must match exactly and case-sensitively after trimming. Unknown labels
                // are ignored, and repeated ones OR the same bit again. For example, "Delete |
                // Write" gives Delete combined with Write.
                switch (ln)
                {
                    case @"Delete":
                        Rights |= AccessMask.Delete;
                        break;
                    case @"Write attributes":
                        Rights |= AccessMask.WriteAttributes;
                        break;
                    case @"Read control":
                        Rights |= AccessMask.ReadControl;
                        break;
                    case @"Write DAC":
                        Rights |= AccessMask.WriteDac;
                        break;
                    case @"Write owner":
                        Rights |= AccessMask.WriteOwner;
                        break;
                    case @"Access synchronize":
                        Rights |= AccessMask.AccessSystemSecurity;
                        break;
                    case @"Access sys sec":
                        Rights |= AccessMask.ReadEA;
                        break;
                    case @"Synchronize":
                        Rights |= AccessMask.Synchronize;
                        break;
                    case @"Access rights 1":
                        Rights |= AccessMask.Read;
                        break;
                    case @"Access rights 2":
                        Rights |= AccessMask.Append;
                        break;
                    case @"Write":
                        Rights |= AccessMask.Write;
                        break;
                    case @"Read attributes":
                        Rights |= AccessMask.ReadAttributes;
                        break;
                    case @"Write EA":
                        Rights |= AccessMask.WriteEA;
                        break;
                }
            }
            return (int)Rights;
        }

        public static int ParseFileAccessForNetApp(string adevt)
        {
            return ParseFileAccess(adevt);
        }

        public static int ParseFileAccessForNetAppCMode(string adevt)
        {
            return ParseFileAccess(adevt, CEventFileAccessRightsSeparatorNetAppCMode);
        }

        public static int ParseFileAccessForCelerra(string adevt)
        {
            return ParseFileAccess(adevt);
        }

        public static Dictionary<string, string> ParseAdevt(string adevt)
        {
            Dictionary<string, string> hash = new Dictionary<string, string>();
            // For example, "a~1#b~2" gives {a: "1", b: "2"}. Items with no '~' or with more than
            // one are dropped.
            foreach (string item in adevt.Split('#'))
            {
                string[] ke = item.Split('~');
                if (ke.Length == 2)
                {
                    // The indexer is used instead of Add, so a duplicate key does not throw and
                    // its last value wins.
                    hash[ke[0]] = ke[1];
                }
            }
            return hash;
        }

    }
}
