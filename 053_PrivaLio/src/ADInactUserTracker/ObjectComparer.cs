/*
 * Orders SUserInfo records for sorting. Higher AccType comes first, then records of the same type
 * run by ascending nlastLogon, with a zero nlastLogon placed after every nonzero value.
 */
using System.Collections;

namespace PrivaLio.ADInactUserTracker
{
    public class ObjectComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // Both arguments must be SUserInfo, or the cast fails.
            SUserInfo o1 = (SUserInfo)x;
            SUserInfo o2 = (SUserInfo)y;

            if (o1.AccType > o2.AccType)
            {
                return -1;
            }
            if (o1.AccType < o2.AccType)
            {
                return 1;
            }
            else
            {
                // Example within one AccType: logons 200, 0 and 100 sort as 100, 200, 0, and two
                // zero values compare equal.
                if (o1.nlastLogon != 0)
                {
                    if (o2.nlastLogon != 0)
                    {
                        if (o1.nlastLogon == o2.nlastLogon)
                        {
                            return 0;
                        }

                        if (o1.nlastLogon > o2.nlastLogon)
                        {
                            return 1;
                        }

                        if (o1.nlastLogon < o2.nlastLogon)
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (o2.nlastLogon != 0)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }

            }
            return 0;
        }
    }

}
