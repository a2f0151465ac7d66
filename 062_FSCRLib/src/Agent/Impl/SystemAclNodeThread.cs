/*
 * Carries out one System ACL run for a single task config on its own thread. It builds the
 * traversal from the task: an omit list, a tune mode taken from the action, error limits, the ACE
 * list parsed from the audit SDDL, and a speed limit. It then enables security and backup
 * privileges under the chosen identity and runs the snapshot collector on a child thread. The
 * collected objects go to NullOutput. A stop request on this thread is passed to the collector.
 * Errors are traced, and the impersonation token and temp directory are always disposed.
 */
using FSCRLib.Agent.Operations;
using FSCRLib.Agent.Version0;
using FSCRLib.DataCollectors.Snapshot;
using FSCRLib.DataCollectors.Snapshot.Security;
using FSCRLib.Impl;
using FSCRLib.Omits;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.UFunctions;
using sessioninterfaces;
using System;
using System.Collections.Generic;
using System.Net;

namespace FSCRLib.Agent.Impl
{
    internal class SystemAclNodeThread : ThreadWrapper
    {
        /// <summary>
        /// Fixed at construction. The temp dir and error listener come from the storage for the
        /// config's StorageId.
        /// </summary>
        SystemAclTaskConfig m_Config;
        IErrorListener m_ErrorListener;
        string m_TreeTraverseTempDir;

        internal SystemAclNodeThread(
            SystemAclTaskConfig config,
            string treeTraverseTempDir,
            IErrorListener errorListener)
        {
            m_Config = config;
            m_TreeTraverseTempDir = treeTraverseTempDir;
            m_ErrorListener = errorListener;
        }

        /// <summary>
        /// TreeTraverse catches its own errors. This outer catch traces anything escaping it, such
        /// as from the finally block.
        /// </summary>
        protected override void ThreadRun()
        {
            try
            {
                TreeTraverse();
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("TreeTraverse(): {0}", ex);
            }
        }

        void TreeTraverse()
        {
            SystemAclTask task = m_Config.Activity;

            ImpersonationToken userToken = null;
            TempPathCleaner tempDir = null;

            try
            {
                Tracer.TraceFormatInfo(
                    "SystemAclNodeThread.ProcessConfig(): Begin {0} \"{1}\\{2}\" for harvester with StorageId={3}",
                    m_Config.Activity.Action,
                    m_Config.Activity.ServerName,
                    m_Config.Activity.ManagedObjectName,
                    m_Config.StorageId);

                // Each run works in its own temp location under the storage's dir, cleaned up by
                // Dispose in finally.
                tempDir = new TempPathCleaner(m_TreeTraverseTempDir);
                string outputPath = tempDir.TempDir;
                Funcs.CreateDirectory(outputPath);

                // Errors in the omit lines are reported to the error listener under the server
                // name.
                OmitCollectList omit = new OmitCollectList(task.ManagedObjectName, OmitCollectList.ReadLines(task.OmitCollectLines, new ErrorsToList(task.ServerName, m_ErrorListener)), false);

                // An action outside the three known ones throws here, so the run is logged in the
                // catch and nothing is traversed.
                SecurityInterceptor.TuneMode mode;
                if (task.Action == SystemAclTask.ActionType.Overwrite)
                {
                    mode = SecurityInterceptor.TuneMode.Overwrite;
                }
                else if (task.Action == SystemAclTask.ActionType.Append)
                {
                    mode = SecurityInterceptor.TuneMode.Append;
                }
                else if (task.Action == SystemAclTask.ActionType.Remove)
                {
                    mode = SecurityInterceptor.TuneMode.Remove;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(task.Action), task.Action, null);
                }

                var options = new ErrorHandler2.Options()
                {
                    EnableAuditErrorBuffering = false,
                    SecurityAccessMode = mode,
                    AccessErrorLimit = task.AccessErrorLimit,
                    IncorrectAuditErrorLimit = task.IncorrectAuditErrorLimit,
                    UnnecessaryAuditErrorLimit = task.UnnecessaryAuditErrorLimit
                };

                ErrorHandler2 errorHandler = new ErrorHandler2(task.ServerName, m_ErrorListener, options);

                // The audit SDDL is parsed into the ACE list the tuner applies.
                SystemAclTuner2 tuner = new SystemAclTuner2(SystemAclTuner2.SddlToAceList(true, task.SddlAudit));
                SnapshotCollector stc = new SnapshotCollector(tempDir.TempDir, omit, errorHandler, tuner, task.Options);

                // A local task uses a token with a zero handle. A remote task logs on with the
                // account from UserAccount and the password passed through
                // EllaVanEncription.Decrypt.
                if (task.IsLocal)
                {
                    userToken = new ImpersonationToken(IntPtr.Zero);
                }
                else
                {
                    NetworkCredential userCredential = TokenProvider.SplitDomain(task.UserAccount, EllaVanEncription.Decrypt(task.UserPassword));
                    userToken = ImpersonateHelper.CreateImpersonationToken(userCredential.UserName, userCredential.Domain, userCredential.Password, 9);
                }

                // Objects pass through a Reductor throttle built from SpeedLimit into NullOutput
                // and are discarded.
                FilterChain<FSObject> filters = new FilterChain<FSObject>(
                    new Reductor<FSObject>(task.SpeedLimit));

                IOutputConveyer<FSObject> nullConveyer =
                    filters.CreateOutputConveyer(new NullOutput<FSObject>());

                using (new ImpersonationContext(userToken))
                {
                    // With the zero handle, privileges are set through the shared PrivilegeCounter
                    // instance. For an impersonated token they are set per thread, and a failure
                    // is only traced.
                    foreach (string s in new string[] {PrivilegeCounter.SE_SECURITY_NAME, PrivilegeCounter.SE_BACKUP_NAME})
                    {
                        if (userToken.TokenHandle == IntPtr.Zero)
                        {
                            PrivilegeCounter.GetInstance().SetPrivileges(s, true);
                        }
                        else
                        {
                            bool privilegeState = true;
                            PrivilegeCounter.SetThreadPrivileges(s, ref privilegeState);
                            if (!privilegeState)
                            {
                                Tracer.TraceFormatInfo("TraverseTree() : Thread privilege not set : {0}", s);
                            }
                        }
                    }

                    ThreadWrapper stcThread = stc.TraverseTreeAsync(task.ServerName, task.SpList, task.MappedPaths, task.PathBounds, nullConveyer, mode);

                    stcThread.Start();

                    // Polls in 100 ms steps, so a stop request is noticed within about 100 ms of
                    // the collector's join timeout.
                    while (!IsStopRequested)
                    {
                        if (stcThread.Join(100))
                        {
                            break;
                        }
                    }

                    // The collector is asked to stop, but this thread does not wait for it to end.
                    if (IsStopRequested && stcThread.IsAlive)
                    {
                        stcThread.Stop();
                    }
                }

                Tracer.TraceFormatInfo(
                    "SystemAclNodeThread.ProcessConfig(): End {0} \"{1}\\{2}\" for harvester with StorageId={3}",
                    m_Config.Activity.Action,
                    m_Config.Activity.ServerName,
                    m_Config.Activity.ManagedObjectName,
                    m_Config.StorageId);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(
                    "SystemAclNodeThread.ProcessConfig(): {0} \"{1}\\{2}\" for harvester with StorageId={3}: {4}",
                    m_Config.Activity.Action,
                    m_Config.Activity.ServerName,
                    m_Config.Activity.ManagedObjectName,
                    m_Config.StorageId,
                    ex);
            }
            finally
            {
                // Runs after success, error or stop, so the logon token and temp dir never outlive
                // the run.
                if (userToken != null)
                {
                    userToken.Dispose();
                }

                if (tempDir != null)
                {
                    tempDir.Dispose();
                }
            }
        }
    }
}
