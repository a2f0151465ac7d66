// Runs the MSP statistics server stand-in from the command line: MspServerStub.exe <folder>. It
// prints the http://127.0.0.1:<port>/ address to set as the MSP address and serves until Enter.
using System;

namespace MspServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: MspServerStub.exe <folder>");
                return 1;
            }
            using (var server = new MspServer(args[0]))
            {
                Console.WriteLine(server.Url);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
