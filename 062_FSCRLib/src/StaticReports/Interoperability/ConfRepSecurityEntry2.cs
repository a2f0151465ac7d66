/*
 * Security report entry that carries a path plus a settable array of entry results.
 */
using System;

using sessioninterfaces.SRSConfigurationReporting;

namespace FSCRLib.StaticReports.Interoperability
{
    internal class ConfRepSecurityEntry2 : ConfRepSecurityEntry, IConfRepSecurityEntry2
    {
        /// <summary>
        /// Only the path reaches the base; the other base fields get Guid.Empty, zero, the default
        /// entry type and false.
        /// </summary>
        public ConfRepSecurityEntry2(string path, EntryResult[] result):
            base(path, Guid.Empty, default(byte), default(ConfRepSecurityEntryType), false)
        {
            _result = result;
        }
        
        public EntryResult[] EntryResult { get { return _result; } set { _result = value; } }
        
        private EntryResult[] _result;
    }
}
