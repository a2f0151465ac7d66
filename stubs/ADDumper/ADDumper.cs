// Stands in for the interop of the product's COM directory dumper (ADDumper, generated from its type
// library on Windows): the members the ADA framework and 021 call. As on Windows, the dumper is a
// COM object reached through IDispatch; creating it needs Windows with the dumper registered.
using System;
using System.Runtime.InteropServices;

namespace ADDumperLib
{
    [ComImport, Guid("6C1E3E1A-2A56-4F7B-9C1E-7A1D5B0E4C11"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IADDumper
    {
        /// <summary>Dumps the directory of the domain (its DN) through the DC given into the dump file and its long-term storage copy.</summary>
        [DispId(1)]
        int SaveADDump(string domainController, string domainDN, string ltsFolder, string dumpFile, string ltsDumpFile);

        /// <summary>A distinguished name as its canonical name (DC=corp,DC=local gives corp.local).</summary>
        [DispId(2)]
        void ConvertName(string name, ref string convertedName);
    }

    /// <summary>The dumper's coclass, created by its CLSID.</summary>
    public class ADDumperClass
    {
        public static readonly Guid ClsId = new Guid("0E8C4B3D-5F2A-4C6B-8D1E-3A7F9B2C5D10");

        private readonly IADDumper dumper;

        public ADDumperClass()
        {
            dumper = (IADDumper)Activator.CreateInstance(Type.GetTypeFromCLSID(ClsId, true));
        }

        public int SaveADDump(string domainController, string domainDN, string ltsFolder, string dumpFile, string ltsDumpFile)
        {
            return dumper.SaveADDump(domainController, domainDN, ltsFolder, dumpFile, ltsDumpFile);
        }

        public static void ConvertName(string name, ref string convertedName)
        {
            new ADDumperClass().dumper.ConvertName(name, ref convertedName);
        }
    }
}
