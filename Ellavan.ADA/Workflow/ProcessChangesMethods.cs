using System;
using System.Collections;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using PrivaLio.DataBase.AD;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// Splits the Exchange objects (their class msExch*) off a domain's changes and joins them back,
    /// so that the directory's own records of Exchange servers are not shown as plain directory
    /// changes.
    /// </summary>
    public static class ProcessChangesMethods
    {
        private const string ExchangeClassPrefix = "msExch";

        /// <summary>The changes of objects of that kind.</summary>
        public static ADChanges SplitChangesByObjectType(OBJECT_TYPE objectType, ADChanges changes)
        {
            var result = new ADChanges();
            result.changes.AddRange(changes.changes.Cast<ADChangeElem>().Where(e => IsOfType(e, objectType)).ToList());
            return result;
        }

        /// <summary>Leaves out the Exchange changes that carry no detail (only the server's own bookkeeping changed).</summary>
        public static ADChanges RemoveUnnecessaryEcrChanges(ADChanges changes)
        {
            var result = new ADChanges();
            result.changes.AddRange(changes.changes.Cast<ADChangeElem>().Where(e => e.arrDetails.Count > 0 || e.ctChangeType != PrivaLio.DataBase.ChangeType.ctModify).ToList());
            return result;
        }

        /// <summary>Takes the Exchange objects out of the domain's changes.</summary>
        public static void FilterExchangeChanges(ADChanges changes, string domainName, bool isRestoreWizard)
        {
            for (int i = changes.changes.Count - 1; i >= 0; i--)
            {
                if (IsOfType((ADChangeElem)changes.changes[i], OBJECT_TYPE.EXCHANGESERVER))
                {
                    changes.changes.RemoveAt(i);
                }
            }
        }

        /// <summary>Both lists' changes in one, the first list's first.</summary>
        public static ADChanges UniteChanges(ADChanges first, ADChanges second, bool isRestoreWizard)
        {
            var result = new ADChanges();
            result.changes.AddRange(first.changes);
            result.changes.AddRange(second.changes);
            return result;
        }

        private static bool IsOfType(ADChangeElem element, OBJECT_TYPE objectType)
        {
            return objectType == OBJECT_TYPE.EXCHANGESERVER && element.strObjectType != null
                && element.strObjectType.StartsWith(ExchangeClassPrefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
