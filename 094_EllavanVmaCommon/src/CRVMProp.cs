/*
 * Holds a named string property and compares its value with another, treating a value that has a
 * semicolon after its first character as a set of items. The comparison trims each item, drops
 * empty ones, and rewrites anything that parses as a boolean into one spelling, then reports the
 * items each side has that the other lacks. When neither side is a list, or either list repeats an
 * item, it falls back to exact string equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Vma.Common
{
    [Serializable]
    public class CRVMProp
    {
        public string m_name;
        public string m_value;
        private bool m_multi = false;

        public CRVMProp(string name, string value)
        {
            m_name = name;
            m_value = value;
            // IndexOf must be greater than zero, so "a;b" counts as a list while ";a" does not.
            m_multi = value.IndexOf(';') > 0;
        }
        public string Name
        {
            get { return m_name; }
        }

        public string Value
        {
            get { return m_value; }
        }

        private bool np;
        internal bool bCounted
        {
            get { return np; }
            set { np = value; }
        }

        /// <summary>
        /// Compare values of properties:
        ///   - in case if property value contains ';' perform comparison without its sort
        ///   - if not return simple string comparison result 
        /// </summary>
        public bool IsValueEqualTo(CRVMProp crvmp, out string val1, out string val2, out bool bMulti)
        {
            // One list-valued side is enough to switch both sides to set comparison.
            bMulti = m_multi || crvmp.m_multi;
            if (bMulti){
                bool hasDuplicates = false;

                IEnumerable<string> normalizeValues(string @in)
                {
                    return @in.Split(';').Select(i => i.Trim()).Where(i => i.Length > 0);
                }
                HashSet<string> addToSet(HashSet<string> i, string s)
                {
                    // bool.TryParse ignores case, so "TRUE" and "true" both become "True" and
                    // count as the same item.
                    if (bool.TryParse(s, out bool val))
                        s = val.ToString();

                    // The captured hasDuplicates flag is shared by both Aggregate calls, so a
                    // repeat on either side makes the method use the exact string comparison at
                    // the end.
                    if (i.Contains(s))
                        hasDuplicates = true;
                    else
                        i.Add(s);
                    return i;
                }

                var left = normalizeValues(m_value);
                var ldx = left.Aggregate(new HashSet<string>(), addToSet);
                if (!hasDuplicates)
                {
                    var right = normalizeValues(crvmp.m_value);
                    var rdx = right.Aggregate(new HashSet<string>(), addToSet);

                    if (!hasDuplicates)
                    {
                        // Joins with ';' the items of one side whose normalized form is missing
                        // from the other side's set, keeping each item's original spelling.
                        string selectDifferentValues(IEnumerable<string> or, HashSet<string> add)
                        {
                            return or.Aggregate(string.Empty, (i, s) =>
                            {
                                string str = bool.TryParse(s, out bool val) ? val.ToString() : s;
                                if (!add.Contains(str))
                                    i += s + ";";
                                return i;
                            }).TrimEnd(';');
                        }

                        val1 = selectDifferentValues(left, rdx);
                        val2 = selectDifferentValues(right, ldx);
                        // Example: "a; b;true" against "True;b;a" leaves both lists empty, so they
                        // are equal; "a;b" against "a;c" gives val1 "b", val2 "c" and false.
                        return val1.Length == 0 && val2.Length == 0;
                    }
                }
            }
            // Reached for single values or after a repeated item; the raw values are returned
            // unchanged.
            val1 = m_value;
            val2 = crvmp.m_value;
            return m_value.Equals(crvmp.m_value);
        }
    }
}
