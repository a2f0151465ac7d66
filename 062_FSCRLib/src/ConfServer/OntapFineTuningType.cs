/*
 * Holds tuning values tagged with TranslateMember, and turns the stored escape-character entries
 * into integer codes. Each entry is either one integer or an inclusive range of two integers
 * joined by a hyphen. The string parser expands each entry, and a malformed entry yields nothing.
 * When no entries were stored, the EscapeEventCharacters getter falls back to a shared default
 * list, which is built once by running the same parser over a fixed set of entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FSCRLib.ConfServer {
    internal class OntapFineTuningType
    {
        [TranslateMember("EscapeEventCharacters", ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve
        , CollectionsStMode = TranslateMember.CollectionsStoreMode.Multivalue)]
        internal System.Collections.ObjectModel.Collection<string> EscapeEventCharactersRaw;

        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int RotationPause = 60;

        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int CDotAuditLogDateTolerance = 60;

        internal System.Collections.Generic.ICollection<int> EscapeEventCharacters
        {
            get
            {
                // A null raw collection means nothing was stored, so the defaults are returned. An
                // empty collection gives an empty result instead. A new list is built on every
                // call, and overlapping entries leave duplicate codes in it.
                if (EscapeEventCharactersRaw == null)
                {
                    return EventDefaultEscaping;
                }

                List<int> result = new List<int>();
                foreach (string rangeString in EscapeEventCharactersRaw)
                {
                    result.AddRange(ParseRange(rangeString));
                }

                return result;
            }
        }

        internal static System.Collections.Generic.ICollection<int> EventDefaultEscaping => eventDefaultEscaping.AsReadOnly();

        /// <summary>
        /// Flattens several entries in order; only the static default list uses this overload.
        /// </summary>
        private static IEnumerable<int> ParseRange(ICollection<string> raw)
        {
            foreach (string rangeString in raw)
            {
                foreach (int text in ParseRange(rangeString))
                {
                    yield return text;
                }
            }
        }

        /// <summary>
        /// For example, "3-6" yields 3, 4, 5, 6 and "9" yields 9. An entry yields nothing when it
        /// has more than one hyphen, a non-numeric side, or a leading hyphen (the split leaves an
        /// empty first part). A range whose start is greater than its end also yields nothing,
        /// because the loop never runs.
        /// </summary>
        private static IEnumerable<int> ParseRange(string raw)
        {
            string[] array;
            int num;
            int end;
            if (raw.Contains("-"))
            {
                array = raw.Split(new char[]
                {
                    '-'
                });
                if (array.Length != 2 || !int.TryParse(array[0], out num) || !int.TryParse(array[1], out end))
                {
                    yield break;
                }
            }
            else
            {
                if (!int.TryParse(raw, out num))
                {
                    yield break;
                }
                end = num;
            }

            for (int start = num; start <= end; start++)
            {
                yield return start;
            }
            yield break;
        }

        /// <summary>
        /// Built when the type is initialized; EventDefaultEscaping hands out a read-only wrapper
        /// over this list.
        /// </summary>
        internal static List<int> eventDefaultEscaping = new List<int>(ParseRange(new string[]
        {
            '\u0001'.ToString(CultureInfo.InvariantCulture), '\u0003' + '-'.ToString(CultureInfo.InvariantCulture) + '\u0006'.ToString(CultureInfo.InvariantCulture), '\u000b'.ToString(CultureInfo.InvariantCulture), '\u000e' + '-'.ToString(CultureInfo.InvariantCulture) + '\u001f'.ToString(CultureInfo.InvariantCulture),
            0xFFFE.ToString(CultureInfo.InvariantCulture), 0xFFFF.ToString(CultureInfo.InvariantCulture)
        }));
    }
}
