/*
 * Runs a small TCP responder that answers text messages built from the product name. Run resolves
 * the host's addresses and starts one listener thread for each address, plus one for loopback.
 * Each thread polls for connections and reads one buffer. It then either replies with an XML list
 * of file versions for the paths given through Add and AddRange, or acknowledges a terminate
 * message. Stop aborts each thread in the array and waits for it, so the listener is stopped in
 * the abort handler. The port and product name given to the constructor are shared by all threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net; using System.Net.Sockets;
using System.Text;
using System.Threading;
using GLOBALS;

namespace PrivaLio.AgentsHelper
{
    /// <summary>
    /// Сервер, который может общаться с установщиком и передавать ему версии исполняемых файлов, находящихся на сервере
    /// </summary>
    [Obsolete("В InstallAgentHelper можно проверить версии через шару. Этот класс теряет смысл.")]
    public class FileVersionsResponser
    {
        private Int32 iPort;
        private string agentProductName;
        /// <summary>
        /// Paths whose versions are reported; every version request reads this list again, so
        /// entries added after Run show up in later answers.
        /// </summary>
        List<string> DLLs = new List<string>();
        /// <summary>
        /// Null until Run gets past host resolution, which lets Stop return early when there is
        /// nothing to abort.
        /// </summary>
        Thread[] ths;

        public FileVersionsResponser(Int32 port, string agentProductName)
        {
            this.iPort = port;
            this.agentProductName = agentProductName;
        }

        public void Add(string filenameWPath)
        {
            DLLs.Add(filenameWPath);
        }

        public void AddRange(IEnumerable<string> filenamesWPath)
        {
            DLLs.AddRange(filenamesWPath);
        }

        public void Run()
        {
            try
            {
                // If resolution throws, the outer catch logs it, ths stays null and no thread
                // starts.
                IPHostEntry ip = Dns.GetHostEntry(Environment.MachineName);
                ip.AddressList[0].ToString();
                // One slot per address plus a final slot for loopback; a host with 2 addresses
                // gets 3 threads, at indices 0, 1 and 2.
                ths = new Thread[ip.AddressList.Length + 1];
                ParameterizedThreadStart thRun = new ParameterizedThreadStart(delegate(object a)
                {
                    IPAddress localAddr = null; ;
                    TcpListener serv = null;
                    try
                    {
                        Trace.TraceInformation("Start listening address {0}:{1}", ((IPAddress)a).ToString(), iPort);
                        IPAddress localAddr2 = (IPAddress)a;
                        localAddr = localAddr2;

                        // An IPv6 address ends its thread at once, but the thread still fills its
                        // slot, so Stop reaches it too.
                        if (localAddr.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            Trace.TraceWarning("IP v6 is not implemented. Address {0} is skipped..", localAddr.ToString());
                            return;
                        }
                        TcpListener serv2 = new TcpListener(localAddr, iPort);
                        serv = serv2;
                        serv.Start();

                        while (true)
                        {
                            try
                            {

                                // Sleeps in 200 ms steps until a connection is waiting, so
                                // AcceptSocket below does not block.
                                while (serv.Pending() == false)
                                {
                                    Int32 delay = 200;
                                    Thread.Sleep(delay);
                                }
                                String lowyData = String.Empty;

                                Socket sock = serv.AcceptSocket();
                                byte[] bytes = new Byte[1024];

                                {
                                    // A single Receive into 1024 bytes; the whole buffer is
                                    // decoded, trailing zero bytes included, and because matching
                                    // uses IndexOf, that padding does not affect the check.
                                    sock.Receive(bytes);
                                    lowyData += Encoding.UTF8.GetString(bytes);
                                }

                                // The ping message is checked first, so a buffer that contains
                                // both the ping and the terminate text gets the version answer.
                                if (lowyData.IndexOf(String.Format(GlobalStringPool.pingMessageTemplate, agentProductName)) > -1)
                                {/*global message about version*/
                                    Trace.TraceInformation("Answer to agent version request");
                                    StringBuilder s = new StringBuilder("<FileVersions>");
                                    foreach (string itDLL in DLLs)
                                    {
                                        FileVersionInfo vi = FileVersionInfo.GetVersionInfo(itDLL);
                                        s.AppendFormat("<{0}>{1}</{0}>", Path.GetFileName(vi.FileName), vi.FileVersion);
                                    }
                                    s.Append("</FileVersions>");
                                    byte[] bytesSend = Encoding.UTF8.GetBytes(s.ToString());
                                    sock.Send(bytesSend);
                                    sock.Shutdown(SocketShutdown.Both);
                                    sock.Close();
                                    Trace.TraceInformation("Answer sended");
                                }
                                else


                                    if (lowyData.IndexOf(String.Format(GlobalStringPool.terminateMessageTemplate, agentProductName)) > -1)
                                    {/*global message terminate*/
                                        Trace.TraceInformation("Answer to terminate request");
                                        // The terminate message is only acknowledged with the
                                        // accept text; this thread keeps listening.
                                        byte[] bytesSend = Encoding.UTF8.GetBytes(String.Format(GlobalStringPool.acceptMessageTemplate, agentProductName));
                                        sock.Send(bytesSend);
                                        sock.Shutdown(SocketShutdown.Both);
                                        sock.Close();
                                        Trace.TraceInformation("Answer terminate sended");
                                    }


                            }
                            catch (Exception ex)
                            {
                                // The abort is passed out to the outer handler so the listener
                                // gets stopped; any other error is logged and the loop waits for
                                // the next connection.
                                if (ex is ThreadAbortException)
                                    throw;
                                else
                                    Trace.TraceError("Exception in work agent thread:{0}", ex.ToString());
                            }
                        }
                    }
                    catch (ThreadAbortException ex)
                    {
                        // Reached when Stop aborts the thread; serv is null if the abort comes
                        // before the listener was created, and stopping it releases the port.
                        if (serv != null)
                            serv.Stop();

                        Trace.TraceInformation("Stop listening address {0}:{1}", ((IPAddress)a).ToString(), iPort);
                    }
                    catch (Exception ex2)
                    {
                        // Other errors, such as Start failing on a port already in use, are
                        // logged, and the thread ends without retrying.
                        Trace.TraceError("Exception in thread:{0}", ex2.ToString());
                    }
                });

                for (Int32 i = 0; i < ip.AddressList.Length; i++)
                {
                    ths[i] = new Thread(thRun);
                    ths[i].Start(ip.AddressList[i]);
                }
                ths[ths.Length - 1] = new Thread(thRun);
                // The last slot always listens on loopback, in addition to the resolved addresses.
                ths[ths.Length - 1].Start(new IPAddress(16777343));//127.0.0.1 as long int
            }
            catch (Exception e)
            {
                Trace.TraceError("Exception in main thread {0}{1}", e.Message, e.StackTrace);
            }
        }

        public void Stop()
        {
            // Run was never called, or host resolution failed.
            if (ths == null)
                return;
            foreach (Thread th in ths)
            {
                try
                {
                    // Threads are aborted one at a time, each polled every 200 ms until it has
                    // ended, so Stop returns only after every thread is finished.
                    th.Abort();
                    while (th.IsAlive)
                        Thread.Sleep(200);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Exception in main thread {0}{1}", e.Message, e.StackTrace);
                }
            }
        }
    }//class...
}
