/*
 * Rewrites the details of Add and Remove events in place. Each PropertyChange becomes a
 * PropertyNameValue holding the new value for Add or the old value for Remove. Other details keep
 * their original order, and Mangle returns true for every event.
 */
using System.Collections.Generic;
using SCMLib.DatabaseManagement;
using SCMLib.Streams.Util.Filters;

namespace SCMLib.EventAnalysis.Filters
{
    /// <summary>
    /// Converts property change details of added and removed objects to property name-value details
    /// </summary>
    public class DetailTypeNormalizer : AlteringFilter<ScEvent>
	{
        private class NormalizingCore : IFilterCore
        {
            public bool Mangle(ref ScEvent item)
            {
                // Events of any other change type are left untouched.
                if (item.ChangeType != ChangeType.Add && item.ChangeType != ChangeType.Remove)
                {
                    return true;
                }

                if (item.Details.Count == 0)
                    return true;

                // Results go into a new list and are written back after the loop, so Details is
                // not changed while it is being enumerated.
                List<IScDetail> details = new List<IScDetail>();
                foreach (var det in item.Details)
                {
                    var atd = det as PropertyChange;
                    if (atd == null)
                    {
                        details.Add(det);
                        continue;
                    }

                    var md = new PropertyNameValue();
                    md.Name = atd.Name;
                    if (item.ChangeType == ChangeType.Add)
                    {
                        md.Value = atd.NewValue;
                    }
                    else if (item.ChangeType == ChangeType.Remove)
                    {
                        md.Value = atd.OldValue;
                    }
                    details.Add(md);
                }

                item.Details.Clear();
                foreach (var det in details)
                {
                    item.Details.Add(det);
                }
                return true;
            }
        }
		
		/// <summary>
		/// A single stateless core is created per filter and returned by every CreateFilterCore
		/// call.
		/// </summary>
		NormalizingCore coreInst;

		public DetailTypeNormalizer()
		{
			coreInst = new NormalizingCore();
		}

		protected override IFilterCore CreateFilterCore()
        {
            return coreInst;
        }
	}
}
