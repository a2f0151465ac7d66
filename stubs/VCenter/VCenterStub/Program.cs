// Runs the vCenter stand-in from the command line: VCenterStub.exe <data file>. It prints the
// /sdk address to point the collector at (its --url setting) and serves until Enter is pressed.
using System;

namespace VCenterStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: VCenterStub.exe <data file>");
                return 1;
            }
            using (var server = new VCenterServer(args[0]))
            {
                Console.WriteLine(server.Url);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
