/*
 * Turns the access text of audit events into numeric access masks, and splits a delimited event
 * string into key/value pairs. ParseFileAccess and ParseRegistryAccess work the same way. Each
 * splits its input on one fixed separator, passes every piece through Funcs.TrimEmptyChars, and
 * ORs in the flag for each token it recognises. The result is the union of the rights named, and
 * unknown tokens add nothing. ParseAdevt splits records on '#' and splits each record into key and
 * value on '~'.
 */
using System;
using Ellavan.Win32Api;
using System.Collections.Generic;
using Ellavan.Registry;

namespace SCMLib.EventAnalysis.Events
{
    internal static class AdevtParser
    {
        /// <summary>
        /// Returns the file-access flags named in accessMask, combined into an int. Empty or wholly
        /// unrecognised text gives 0. A token that appears twice changes nothing, because OR-ing
        /// the same flag again has no effect. A null accessMask throws at the Split call.
        /// </summary>
        internal static int ParseFileAccess(string accessMask)
        {
            Win32Unicode.AccessMask result =
                (Win32Unicode.AccessMask) 0;
            // StringSplitOptions.None keeps empty pieces, such as the one between two separators
            // in a row; they match no case and add no flag.
            string[] elements = accessMask.Split(
                new[] { af.xh(-1183009548) },
                StringSplitOptions.None);
            foreach (string element in elements)
            {
                string elem = Funcs.TrimEmptyChars(element);
                // The hash only narrows the choice to one case, and the string equality check then
                // confirms the token. A different string that happens to share the hash therefore
                // adds nothing.
                switch (aj.ComputeStringHash(elem))
                {
                    case 3363133671u:
                        if (elem == af.xh(-1183045485))
                            result |= Win32Unicode.AccessMask.Write;
                        break;
                    case 3178579862u:
                        if (elem == af.xh(-1183045460))
                            result |= Win32Unicode.AccessMask.Append;
                        break;
                    case 3211988005u:
                        if (elem == af.xh(-1183045447))
                            result |= Win32Unicode.AccessMask.WriteEA;
                        break;
                    case 3144877529u:
                        if (elem == af.xh(-1183044790))
                            result |= Win32Unicode.AccessMask.WriteAttributes;
                        break;
                    case 4144731993u:
                        if (elem == af.xh(-1183044793))
                            result |= Win32Unicode.AccessMask.WriteDac;
                        break;
                    case 4294891921u:
                        if (elem == af.xh(-1183044784))
                            result |= Win32Unicode.AccessMask.WriteOwner;
                        break;
                    case 4278114302u:
                        if (elem == af.xh(-1183044853))
                            result |= Win32Unicode.AccessMask.Synchronize;
                        break;
                    case 4261336683u:
                        if (elem == af.xh(-1183044755))
                            result |= Win32Unicode.AccessMask.AccessSystemSecurity;
                        break;
                    case 17540887u:
                        if (elem == af.xh(-1183044738))
                            result |= Win32Unicode.AccessMask.Delete;
                        break;
                    case 3346356052u:
                        if (elem == af.xh(-1183044860))
                            result |= Win32Unicode.AccessMask.Read;
                        break;
                    case 3161655148u:
                        if (elem == af.xh(-1183044847))
                            result |= Win32Unicode.AccessMask.ReadAttributes;
                        break;
                    case 4127954374u:
                        if (elem == af.xh(-1183044830))
                            result |= Win32Unicode.AccessMask.ReadControl;
                        break;
                    case 3195357481u:
                        if (elem == af.xh(-1183044801))
                            result |= Win32Unicode.AccessMask.ReadEA;
                        break;
                }
            }
            // Returned as int to match the ParseAccessMask overrides that call this method.
            return (int) result;
        }

        /// <summary>
        /// Builds REGSAM flags the same way ParseFileAccess builds file flags. The first six cases
        /// compare against the same tokens as the matching cases there, such as delete and read
        /// control. The last six map key-specific rights such as query value and create link.
        /// </summary>
        internal static int ParseRegistryAccess(string accessMask)
        {
            REGSAM result = (REGSAM) 0;
            string[] elements = accessMask.Split(
                new[] { af.xh(-1183009548) },
                StringSplitOptions.None);
            foreach (string element in elements)
            {
                string elem = Funcs.TrimEmptyChars(element);
                switch (aj.ComputeStringHash(elem))
                {
                    case 17540887u:
                        if (elem == af.xh(-1183044738))
                            result |= REGSAM.DELETE;
                        break;
                    case 4127954374u:
                        if (elem == af.xh(-1183044830))
                            result |= REGSAM.READ_CONTROL;
                        break;
                    case 4144731993u:
                        if (elem == af.xh(-1183044793))
                            result |= REGSAM.WRITE_DAC;
                        break;
                    case 4294891921u:
                        if (elem == af.xh(-1183044784))
                            result |= REGSAM.WRITE_OWNER;
                        break;
                    case 4278114302u:
                        if (elem == af.xh(-1183044853))
                            result |= REGSAM.SYNCHRONIZE;
                        break;
                    case 4261336683u:
                        if (elem == af.xh(-1183044755))
                            result |= REGSAM.ACCESS_SYSTEM_SECURITY;
                        break;
                    case 3144730434u:
                        if (elem == af.xh(-1183044664))
                            result |= REGSAM.KEY_QUERY_VALUE;
                        break;
                    case 3161508053u:
                        if (elem == af.xh(-1183044667))
                            result |= REGSAM.KEY_SET_VALUE;
                        break;
                    case 3044064720u:
                        if (elem == af.xh(-1183044650))
                            result |= REGSAM.KEY_CREATE_SUB_KEY;
                        break;
                    case 3060842339u:
                        if (elem == af.xh(-1183044637))
                            result |= REGSAM.KEY_ENUMERATE_SUB_KEYS;
                        break;
                    case 3077619958u:
                        if (elem == af.xh(-1183044612))
                            result |= REGSAM.KEY_NOTIFY;
                        break;
                    case 3094397577u:
                        if (elem == af.xh(-1183044727))
                            result |= REGSAM.KEY_CREATE_LINK;
                        break;
                }
            }
            return (int) result;
        }

        /// <summary>
        /// Builds a dictionary from '#'-separated records, each holding a key and a value split by
        /// '~'. For example, "a~1#b~2#c" gives {a: "1", b: "2"}. A value may be empty: "k~" maps k
        /// to "". Keys use the default case-sensitive comparer, so "A" and "a" are separate
        /// entries.
        /// </summary>
        public static Dictionary<string, string> ParseAdevt(string adevt)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string[] adevtStrings = adevt.Split('#');
            foreach (string adevtString in adevtStrings)
            {
                string[] adevtInfo = adevtString.Split('~');
                // A record with no '~' (such as "c") or with more than one (such as "x~y~z") does
                // not split into exactly two parts and is skipped. When a key repeats, the indexer
                // assignment lets the later record overwrite the earlier one.
                if (adevtInfo.Length == 2)
                    result[adevtInfo[0]] = adevtInfo[1];
            }
            return result;
        }
    }
}
