// Runs the SSRS 2005 report server stand-in from the command line: ReportServerStub.exe <catalog folder>.
// It prints the http://127.0.0.1:<port>/ReportServer address to give as the report server URL and
// serves until Enter is pressed.
using System;

namespace ReportServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ReportServerStub.exe <catalog folder>");
                return 1;
            }
            using (var server = new ReportServer(args[0]))
            {
                Console.WriteLine(server.Url);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
