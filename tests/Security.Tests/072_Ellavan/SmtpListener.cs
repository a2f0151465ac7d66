using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Security.Tests.PEA
{
    /// <summary>
    /// A small SMTP server on a free loopback port that keeps every message it is given; stopped
    /// by Dispose.
    /// </summary>
    public sealed class SmtpListener : IDisposable
    {
        public sealed class Message
        {
            public readonly List<string> To = new List<string>();
            public string Data;
        }

        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread thread;
        public readonly List<Message> Messages = new List<Message>();

        public SmtpListener()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        client.ReceiveTimeout = 10000;
                        Talk(client.GetStream());
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Talk(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            writer.WriteLine("220 localhost SMTP");
            var message = new Message();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string command = line.ToUpperInvariant();
                if (command.StartsWith("RCPT TO:"))
                    message.To.Add(line.Substring(8).Trim().Trim('<', '>'));
                if (command == "DATA")
                {
                    writer.WriteLine("354 go on");
                    var data = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                        data.AppendLine(line);
                    message.Data = data.ToString();
                    lock (Messages)
                        Messages.Add(message);
                    message = new Message();
                    writer.WriteLine("250 kept");
                }
                else if (command == "QUIT")
                {
                    writer.WriteLine("221 bye");
                    return;
                }
                else
                {
                    writer.WriteLine("250 ok");
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
            thread.Join(5000);
        }
    }
}
