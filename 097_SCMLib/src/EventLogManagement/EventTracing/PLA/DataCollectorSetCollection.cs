/*
 * Lists the data collector sets on a machine across every namespace in
 * PlaComWrapper.NamespaceList. It returns each set's XML, keyed as namespace/name. One collection
 * object is reused for every namespace.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SCMLib.ComSec;
using SCMLib.StateInTime.Library.Common.Retry;
using SCMLib.ThreadManagement;

namespace SCMLib.EventLogManagement.EventTracing.PLA
{
    internal class DataCollectorSetCollection : PlaComObject
    {
        private Interop.IDataCollectorSetCollection _collection;

        public DataCollectorSetCollection(string machineName)
            : base(machineName,PlaComWrapper.IDataCollectorSetCollectionClSid, typeof(Interop.IDataCollectorSetCollection).GUID)
        {
            _collection = (Interop.IDataCollectorSetCollection)cobj;
        }

        internal IDictionary<string, string> EnumerateDataCollectorSets()
        {
            Interop.IDataCollectorSetCollection coll = (Interop.IDataCollectorSetCollection)cobj;
            IDictionary<string, string> map = new Dictionary<string, string>();
            foreach (string ns in PlaComWrapper.NamespaceList)
            {
                RetryHelper.ExecuteWithMultiplyingRetryTimeoutOnException(() =>
                {
                    coll.Clear();
                    coll.GetDataCollectorSets(null, String.Format(@"{0}/*", ns));
                },
 PlaComWrapper.IsComOperationExceptionSuitableForRetrying,
                    "EnumerateDataCollectorSets()->coll.GetDataCollectorSets",
                    PlaComWrapper.ComOperationRetrySettings,
                    ThreadManagement.CancellationToken.None);

                for (int i = 0; i < coll.Count; i++)
                {
                    // On a remote machine, cloaking is turned on for each set before its members
                    // are read.
                    if (!IsLocal)
                        ComHelper.EnableCloaking(coll[i], typeof(Interop.IDataCollectorSet).GUID);
                    // Any failure reading an item skips it, including a repeated key, on which
                    // Dictionary.Add throws.
                    try
                    {
                        map.Add(String.Format(@"{0}/{1}", ns, coll[i].name), coll[i].Xml);
                    }
                    catch (Exception)
                    {
                        //skip inaccessible objects
                    }
                }
            }
            return map;

        }        
    }
}
