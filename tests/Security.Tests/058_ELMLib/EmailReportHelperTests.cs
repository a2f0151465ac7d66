using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ELMLib;
using ELMLib.License;
using Ellavan.UAVR.Common.EventLog;
using Xunit;

namespace Security.Tests.ELMLib
{
    public class EmailReportHelperTests : IDisposable
    {
        /// <summary>
        /// A one-connection-at-a-time SMTP listener on loopback that keeps each message's DATA.
        /// </summary>
        private sealed class SmtpListener : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread thread;
            public readonly List<string> Messages = new List<string>();

            public SmtpListener()
            {
                listener.Start();
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            public int Port
            {
                get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                        using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                        {
                            client.ReceiveTimeout = 10000;
                            writer.WriteLine("220 localhost ready");
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                                if (verb == "DATA")
                                {
                                    writer.WriteLine("354 go ahead");
                                    var data = new StringBuilder();
                                    while ((line = reader.ReadLine()) != null && line != ".")
                                        data.AppendLine(line);
                                    lock (Messages)
                                        Messages.Add(data.ToString());
                                    writer.WriteLine("250 queued");
                                }
                                else if (verb == "QUIT")
                                {
                                    writer.WriteLine("221 bye");
                                    break;
                                }
                                else
                                    writer.WriteLine("250 ok");
                            }
                        }
                    }
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }

            public void Dispose()
            {
                listener.Stop();
                thread.Join(5000);
            }
        }

        private sealed class Licence : ILicenseManager
        {
            public bool IsEvaluation { get; set; }
            public bool IsExpired { get; set; }
            public bool IsFreeware { get; set; }
            public bool IsUnavailable { get; set; }
            public bool IsOutOfCompliance { get; set; }
            public int DaysLeft { get; set; }
        }

        private sealed class EventLogRecorder : IEventLogWrapper
        {
            public readonly List<string> Written = new List<string>();

            public void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters)
            {
                Written.Add(id + " " + type + " " + string.Join("|", parameters));
            }
        }

        private readonly string health = Path.Combine(Path.GetTempPath(), "i16health-" + Guid.NewGuid().ToString("N"));
        private readonly SmtpListener smtp = new SmtpListener();

        public void Dispose()
        {
            smtp.Dispose();
            if (Directory.Exists(health))
                Directory.Delete(health, true);
        }

        private EmailReportHelper Helper(Licence licence, params string[] recipients)
        {
            var settings = new PrivaLio.SMTPSettings { SmtpServer = "127.0.0.1", SmtpPort = smtp.Port, SmtpUserFrom = "elm@corp.example" };
            var sender = new EmailSender(new SmtpMailer(settings));
            return new EmailReportHelper("elm@corp.example", sender, recipients, "MO1", "collector-01", licence);
        }

        /// <summary>
        /// The HTML of a received message: its base64 body, decoded.
        /// </summary>
        private static string Body(string message)
        {
            int split = message.IndexOf("\n\n", StringComparison.Ordinal);
            Assert.Contains("Content-Transfer-Encoding: base64", message.Substring(0, split));
            return Encoding.UTF8.GetString(Convert.FromBase64String(message.Substring(split + 2).Replace("\n", string.Empty)));
        }

        [Fact]
        public void ReportGoesToEveryRecipientWithTheCollectionState()
        {
            var events = new EventLogRecorder();
            var provider = new HealthDataProvider(events, health, "MO1");
            provider.AppendRecord(global::ELMLib.EventsHelper.GetCommonErrorEvent("Access denied", "PC1"));

            Helper(new Licence { DaysLeft = 20 }, "ops@corp.example", "audit@corp.example").SendReport(provider);

            Assert.Equal(2, smtp.Messages.Count);
            string html = Body(smtp.Messages[0]);
            Assert.Contains("Subject: Event Log Manager: MO1 collection state", smtp.Messages[1]);
            Assert.Contains("To: audit@corp.example", smtp.Messages[1]);
            Assert.Contains("<title>Ellavan Event Log Manager - collector-01</title>", html);
            Assert.Contains("<td class=\"label\">Collection state</td><td>Error</td>", html);
            Assert.Equal("2002 Error MO1|PC1|Access denied", events.Written[0]);
        }

        [Fact]
        public void LicenceExpiredNoticeIsSent()
        {
            var provider = new HealthDataProvider(new EventLogRecorder(), health);
            Helper(new Licence { IsOutOfCompliance = true }, "ops@corp.example").SendLicenseExpired(provider);

            string html = Body(smtp.Messages[0]);
            Assert.Contains("The license of Ellavan Event Log Manager on collector-01 has expired.", html);
            Assert.Contains("out of compliance", html);
        }

        [Fact]
        public void FailedRecipientsAreNotedAndRaisedTogetherAfterTheOthers()
        {
            var events = new EventLogRecorder();
            var provider = new HealthDataProvider(events, health);
            smtp.Dispose();

            Assert.Throws<CommonWarningException>(() => Helper(new Licence(), "a@corp.example", "b@corp.example").SendReport(provider));
            Assert.Equal(2u, provider.GetLogEventsSummary()[LogEventLevel.Warn]);
            Assert.Equal(2, events.Written.Count);
        }

        [Fact]
        public void NoRecipientsSendsNothing()
        {
            Helper(new Licence()).SendReport(new HealthDataProvider(new EventLogRecorder(), health));
            Assert.Empty(smtp.Messages);
        }
    }
}
