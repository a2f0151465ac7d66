/*
 * Wraps one data collector set COM object on a given machine, created through the PlaComObject
 * base, and loads, saves, starts and stops named sets with it. Each operation on an existing set
 * first calls Query by name, which loads that set into the shared object. Later calls act on
 * whichever set was loaded last.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

using SCMLib.StateInTime.Library.Common.Retry;
using SCMLib.ThreadManagement;

namespace SCMLib.EventLogManagement.EventTracing.PLA
{
    internal class DataCollectorSet : PlaComObject
    {
        private Interop.IDataCollectorSet _set;

        public DataCollectorSet(string machineName)
            : base(machineName, PlaComWrapper.IDataCollectorSetClSid, typeof(Interop.IDataCollectorSet).GUID)
        {
            _set = (Interop.IDataCollectorSet)cobj;
        }

        private static bool ExecQueryOnDataCollector(Interop.IDataCollectorSet dSet, string qName)
        {
            try
            {
                // Query is retried with growing timeouts while the retry predicate accepts the COM
                // error.
                RetryHelper.ExecuteWithMultiplyingRetryTimeoutOnException(() => dSet.Query(qName, null),
                      PlaComWrapper.IsComOperationExceptionSuitableForRetrying,
                    "ExecQueryOnDataCollector(dSet,string)",
                    PlaComWrapper.ComOperationRetrySettings,
                    ThreadManagement.CancellationToken.None);
                return true;
            }
            catch (COMException exc)
            {
                // After retrying, this one error code becomes false; any other COM error is
                // rethrown.
                if (exc.ErrorCode == unchecked((int)0x80300002))
                    return false;
                throw;
            }
        }

        public bool Stop(string qName)
        {
            if (ExecQueryOnDataCollector(_set, qName))
            {
                // Only a set that exists and is running is stopped; a missing or idle set gives
                // false.
                if (_set.Status == Interop.DataCollectorSetStatus.plaRunning)
                {
                    _set.Stop(true);
                    return true;
                }
            }
            return false;
        }

        public DataCollectorSetConfig Save(string qName, string xml)
        {
            _set.SetXml(xml);
            // Create-or-modify commits the XML just set under qName; the returned config reads the
            // XML back after the commit.
            _set.Commit(qName, null, Interop.CommitMode.plaCreateOrModify);
            return new DataCollectorSetConfig(_set.Xml, qName);
        }


        public DataCollectorSetConfig ReadConfig(string qName)
        {
            // A set that Query cannot find is reported as an out-of-range argument.
            if (!ExecQueryOnDataCollector(_set, qName))
                throw new ArgumentOutOfRangeException("qName", qName, null);
            return new DataCollectorSetConfig(_set.Xml, qName);
        }

        public void Start(string qName)
        {
            if (!ExecQueryOnDataCollector(_set, qName))
                throw new ArgumentOutOfRangeException("qName", qName, null);
            _set.start(true);
        }

        public void StartSession(DataCollectorSetConfig config)
        {
            // Saving first loads the given XML into the object, so the start that follows applies
            // to that set.
            Save(config.QualifiedName, config.RawXml);            
            _set.start(true);
        }

    }
}
