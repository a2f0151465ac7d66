/*
 * Queries Win32_TerminalServiceSetting over WMI. Init replaces the base class's searchers with a
 * single query on the default scope and raises authentication to packet privacy. When that query
 * throws a ManagementException, TestSearcher appends \TerminalServices to the searcher's scope
 * path and tries once more.
 */
using System.Management;

namespace SCMLib.DataCollecting
{
    internal class TerminalServicesDataProvider : WMIDataProvider
    {
        public TerminalServicesDataProvider(string computerName, System.Net.NetworkCredential credential, ErrorHandler handler, SCMLib.Omits.OmitCollectList omits, Ellavan.WSA.Common.ICancellationToken cancellationToken)
            : base(computerName, credential, handler, "Win32_TerminalServiceSetting", omits, cancellationToken)
        {
        }

        public override void Init()
        {
            base.Init();
            _defaultScope.Options.Authentication = AuthenticationLevel.PacketPrivacy;

            // Searchers created by base.Init are disposed before the list is cleared, so only the
            // new query remains.
            foreach (var item in _searches)
                item.Dispose();

            _searches.Clear();
            _searches.AddLast(new ManagementObjectSearcher(_defaultScope, new SelectQuery("Win32_TerminalServiceSetting")));
        }

        public override string ToString()
        {
            return "Search by Win32_TerminalServiceSetting";
        }

        protected override ManagementObjectCollection TestSearcher(ManagementObjectSearcher searcher)
        {
            try
            {
                return base.TestSearcher(searcher);
            }
            catch (ManagementException)
            {
                searcher.Scope.Path.Path += @"\TerminalServices";
                // A second failure is not caught here and passes to the caller.
                return base.TestSearcher(searcher);
            }
        }
    }
}
