using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PrivaLio;
using Xunit;

namespace Security.Tests.PrivaLioTests
{
    // VerifyMail shows a message box, so it shares the forms collection.
    [Collection("WinForms")]
    public class MailTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pl-mail-" + Guid.NewGuid().ToString("N"));

        public MailTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void SmartSendMailDeliversTheMessageWithItsAttachment()
        {
            string report = Path.Combine(dir, "report.csv");
            File.WriteAllText(report, "user;last logon");
            using (var server = new LoopbackSmtpServer())
            {
                var settings = new SMTPSettings { SmtpServer = "127.0.0.1", SmtpPort = server.Port, SmtpUserFrom = "auditor@example.test" };
                using (var message = new MailMessage { Subject = "Inactive users" })
                {
                    message.To.Add("admin@example.test");
                    message.Body = "See the report.";
                    message.Attachments.Add(new Attachment(report));
                    new MailSender(settings, message, 10000).SmartSendMail();
                }
                string data = server.Received();
                Assert.Contains("MAIL FROM:<auditor@example.test>", data);
                Assert.Contains("RCPT TO:<admin@example.test>", data);
                Assert.Contains("Subject: Inactive users", data);
                Assert.Contains("report.csv", data);
            }
        }

        [Fact]
        public void VerifyReportsARejectedAddressAndAnUnreachableServer()
        {
            string rejected;
            using (var server = new LoopbackSmtpServer(rejectRecipients: true))
                rejected = ShownMessage(() => VerifyMail.Verify("nobody@example.test", "127.0.0.1", server.Port.ToString(), "auditor@example.test", "Auditor"));
            Assert.StartsWith("The server rejected the recipient", rejected);

            int closedPort;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string unreachable = ShownMessage(() => VerifyMail.Verify("admin@example.test", "127.0.0.1", closedPort.ToString(), "auditor@example.test", "Auditor"));
            Assert.StartsWith("Failed to send the test message", unreachable);
        }

        // VerifyMail tells its result in a message box; a timer on this thread reads and closes it
        // (Mono's message box form keeps its text in a private field).
        private static string ShownMessage(Action verify)
        {
            string text = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        var field = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        text = field == null ? form.Text : (string)field.GetValue(form);
                        form.Close();
                        timer.Stop();
                        return;
                    }
                };
                timer.Start();
                verify();
            }
            return text;
        }

        // A one-connection SMTP server on loopback that records what the client sends.
        private sealed class LoopbackSmtpServer : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly StringBuilder received = new StringBuilder();
            private readonly Task session;

            public LoopbackSmtpServer(bool rejectRecipients = false)
            {
                listener.Start();
                session = Task.Run(() => Serve(rejectRecipients));
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public string Received()
            {
                Assert.True(session.Wait(TimeSpan.FromSeconds(20)), "the SMTP session did not end");
                return received.ToString();
            }

            private void Serve(bool rejectRecipients)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    client.ReceiveTimeout = 15000;
                    writer.WriteLine("220 loopback ESMTP");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        received.AppendLine(line);
                        string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                        if (verb == "EHLO" || verb == "HELO") writer.WriteLine("250 loopback");
                        else if (verb == "MAIL") writer.WriteLine("250 OK");
                        else if (verb == "RCPT") writer.WriteLine(rejectRecipients ? "550 No such user" : "250 OK");
                        else if (verb == "DATA")
                        {
                            writer.WriteLine("354 End with <CRLF>.<CRLF>");
                            while ((line = reader.ReadLine()) != null && line != ".")
                                received.AppendLine(line);
                            writer.WriteLine("250 Queued");
                        }
                        else if (verb == "QUIT") { writer.WriteLine("221 Bye"); break; }
                        else if (verb == "RSET") writer.WriteLine("250 OK");
                        else writer.WriteLine("502 Not implemented");
                    }
                }
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }
    }
}
