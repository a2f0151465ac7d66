// Stands in for the MSP statistics server that the licence usage statistics sender (011) and the
// MSP configuration uploader (014) post their XML to. It listens on loopback only, answers each
// POST with 200 OK and writes its body to the next numbered file (1.xml, 2.xml, ...) in its folder;
// any other method is answered 405.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MspServerStub
{
    public sealed class MspServer : IDisposable
    {
        private readonly string folder;
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;
        private int received;

        public MspServer(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public string Url { get; private set; }

        public void Dispose()
        {
            listener.Close();
            thread.Join(5000);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    if (context.Request.HttpMethod == "POST")
                    {
                        string file = Path.Combine(folder, Interlocked.Increment(ref received) + ".xml");
                        using (Stream body = File.Create(file))
                        {
                            context.Request.InputStream.CopyTo(body);
                        }
                        context.Response.StatusCode = 200;
                    }
                    else
                    {
                        context.Response.StatusCode = 405;
                    }
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }
    }
}
