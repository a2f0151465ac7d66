using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Email.Sender;
using Ellavan.Vma.Common.EmailNotifier;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.VmaCommon
{
    /// <summary>
    /// The notifiers run in an application domain whose settings register the e-mail component
    /// stand-in, as a collector's App.config does, and mail through an SMTP listener on loopback.
    /// </summary>
    [Collection("AuditCore store")]
    public class NotificationTests : StoreFolderTest
    {
        /// <summary>Takes one message per connection and keeps its DATA text.</summary>
        internal sealed class SmtpListener : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly Thread thread;
            public readonly List<string> Messages = new List<string>();

            public SmtpListener()
            {
                listener.Start();
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            void Serve()
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (var reader = new StreamReader(client.GetStream()))
                        using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                        {
                            client.ReceiveTimeout = 10000;
                            writer.WriteLine("220 localhost");
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                string verb = line.Split(' ')[0].ToUpperInvariant();
                                if (verb == "DATA")
                                {
                                    writer.WriteLine("354 go on");
                                    var data = new List<string>();
                                    while ((line = reader.ReadLine()) != null && line != ".")
                                        data.Add(line);
                                    lock (Messages) Messages.Add(string.Join("\n", data));
                                    writer.WriteLine("250 queued");
                                }
                                else if (verb == "QUIT")
                                {
                                    writer.WriteLine("221 bye");
                                    break;
                                }
                                else
                                {
                                    writer.WriteLine("250 ok");
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            public void Dispose()
            {
                listener.Stop();
                thread.Join(5000);
            }
        }

        /// <summary>Runs a notifier inside the application domain.</summary>
        public sealed class Runner : MarshalByRefObject
        {
            public string Send(string storeDir, string dataPath, bool summary)
            {
                Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DIR", storeDir);
                var host = new HostInfo("mo-1", "Virtual plan", new Dictionary<string, string>(),
                    new RepositoryConfiguration { StoreDataPath = dataPath },
                    new SummaryNotificationConfiguration { EmailRecipients = new Dictionary<string, bool> { { "ops@example.test", true }, { "off@example.test", false } } },
                    new StateInTimeConfiguration());
                var licenses = new LicenseManager(ConfigServerFactory.GetInstance());
                CommonEmailNotifier notifier;
                if (summary)
                {
                    var changes = new List<IACNode>();
                    foreach (int action in new[] { 1, 3, 3 })
                    {
                        IACNode change = ACNodeFactory.CreateNode(null, "change");
                        change.SetAttribute(CommonConfigStorePaths.AcNodeActionAttributeName, action);
                        changes.Add(change);
                    }
                    notifier = new SummaryEmailNotifier(host, licenses, changes, CollectResult.Success, CancellationToken.None);
                }
                else
                {
                    notifier = new LicenseEmailNotifier(host, licenses, CollectResult.Warning, CancellationToken.None);
                }
                return notifier.Send().Status.ToString();
            }
        }

        string SendInDomain(int smtpPort, bool summary)
        {
            using (IACNode root = ACNodeFactory.CreateNode("_CONFIGURATION"))
            {
                IACNode smtp = root.AddChild("Common").AddChild("SmtpSettings");
                smtp.SetAttribute("SmtpServer", "127.0.0.1");
                smtp.SetAttribute("SmtpPort", smtpPort);
                smtp.SetAttribute("SmtpFromAddress", "vma@example.test");
                ConfigServerFactory.GetInstance().Store(root, EnumStoreMode.esmUpdate);
            }
            using (IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters"))
            {
                IACNode info = licenses.AddChild(CollectorConfigStorePaths.CollectorGuid).AddChild("LicenseInfo");
                info.SetAttribute("Type", "Trial");
                info.SetAttribute("ExpirationDate", DateTime.UtcNow.AddDays(10).ToString("o"));
                ConfigServerFactory.GetInstance().Store(licenses, EnumStoreMode.esmUpdate);
            }
            string config = Path.Combine(Dir, "collector.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"Utils_EmailClient_EmailNotificationClientComponentName\" " +
                "value=\"EmailNotificationClient.EmailNotificationClient, EmailNotificationClient\" /></appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("collector", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                return runner.Send(Dir, Dir, summary);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void LicenseNotifierMailsTheLicenceState()
        {
            using (var smtp = new SmtpListener())
            {
                Assert.Equal(nameof(SendStatus.Accepted), SendInDomain(smtp.Port, false));

                string message = smtp.Messages.Single();
                Assert.Contains("To: ops@example.test", message);
                Assert.DoesNotContain("off@example.test", message);
                Assert.Contains("Subject: {0} alert", message);
                Assert.Contains("Trial", message);
                Assert.Contains("License", message);
            }
        }

        [Fact]
        public void SummaryNotifierMailsTheChangesAndTheirCounts()
        {
            using (var smtp = new SmtpListener())
            {
                Assert.Equal(nameof(SendStatus.Accepted), SendInDomain(smtp.Port, true));

                string message = smtp.Messages.Single();
                Assert.Contains("Changes: 3", message);
                // One add and two modifications by the action each change node carries.
                Assert.Matches("ChangesCount = 1\\s+Utils_EmailClient_ChangeType = ADD", message);
                Assert.Matches("ChangesCount = 2\\s+Utils_EmailClient_ChangeType = MODIFY", message);
            }
        }
    }
}
