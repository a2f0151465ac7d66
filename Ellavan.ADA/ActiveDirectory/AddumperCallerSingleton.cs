using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ADDumperLib;

namespace Ellavan.ADA.ActiveDirectory
{
    /// <summary>The one directory dumper of the process, its calls checked.</summary>
    public sealed class AddumperCallerSingleton
    {
        private static readonly Lazy<AddumperCallerSingleton> instance = new Lazy<AddumperCallerSingleton>(() => new AddumperCallerSingleton());
        private readonly Lazy<ADDumperClass> dumper = new Lazy<ADDumperClass>(() => new ADDumperClass());

        public static AddumperCallerSingleton Instance
        {
            get { return instance.Value; }
        }

        /// <summary>Dumps the domain through its DC into the dump file (and the long-term storage copy); a failing HRESULT throws.</summary>
        public void SaveADDump(string domainController, string domainDN, string ltsFolder, string dumpFile, string ltsDumpFile)
        {
            Trace.TraceInformation("Dumping [{0}] through [{1}] to [{2}]", domainDN, domainController, dumpFile);
            int hr = dumper.Value.SaveADDump(domainController, domainDN, ltsFolder, dumpFile, ltsDumpFile);
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }
}
