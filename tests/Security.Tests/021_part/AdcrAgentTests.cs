using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.ConfigFileEngine;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Exchange.Workflow;
using Ellavan.AuditCore;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.AdcrAgent
{
    /// <summary>The agent started as the console starts it: a process of its own, its trace on stderr.</summary>
    internal static class Agent
    {
        public static readonly Guid Container = new Guid("11111111-1111-1111-1111-111111111111");
        public static readonly Guid ScopeItem = new Guid("22222222-2222-2222-2222-222222222222");

        public static (int ExitCode, string Trace) Run(string exe, string storeDir, int waitSeconds, params string[] args)
        {
            return Start("mono", "\"" + exe + "\" " + string.Join(" ", args), storeDir, waitSeconds);
        }

        public static (int ExitCode, string Trace) Start(string program, string arguments, string storeDir, int waitSeconds)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Error";
            start.EnvironmentVariables["ELLAVAN_AUDITCORE_DIR"] = storeDir;
            using (Process process = Process.Start(start))
            {
                var trace = new System.Text.StringBuilder();
                process.ErrorDataReceived += (s, e) => { lock (trace) trace.AppendLine(e.Data); };
                process.BeginErrorReadLine();
                process.StandardOutput.ReadToEndAsync();
                // A run that ends in an error box waits for the user: it is stopped here.
                if (!process.WaitForExit(waitSeconds * 1000))
                {
                    process.Kill();
                    process.WaitForExit(5000);
                    lock (trace) return (-1, trace.ToString());
                }
                process.WaitForExit();
                lock (trace) return (process.ExitCode, trace.ToString());
            }
        }

        /// <summary>A domain task of the audited system, as the configurator stores it.</summary>
        public static void StoreTask(Guid auditedSystem, string domain)
        {
            using (IACNode root = ACNodeFactory.CreateNode("ManagedObjects"))
            {
                IACNode mo = root.AddChild(Container.ToString());
                mo.SetAttribute("Name", domain);
                mo.AddChild("RequestorSettings").SetAttribute("Username", @"CORP\auditor");
                IACNode system = mo.AddChild("AuditedSystems").AddChild(auditedSystem.ToString());
                system.SetAttribute("LogonSessionStorageEnabled", true);
                IACNode threading = system.AddChild("ThreadingSettings");
                threading.SetAttribute("MinThreads", 3);
                threading.SetAttribute("MaxThreads", 64);
                threading.SetAttribute("WaitIntervalMinutes", 90);
                ConfigServerFactory.GetInstance().Store(root, EnumStoreMode.esmUpdate);
            }
        }
    }

    [Collection("AuditCore store")]
    public class AgentProgramTests : StoreFolderTest
    {
        private static readonly string Exe = typeof(WorkflowExecutionFactory).Assembly.Location;

        [Fact]
        public void RefusedArgumentsEndTheRunWithExitCodeOne()
        {
            var run = Agent.Run(Exe, Dir, 60, "/Bogus");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Argument refused: /Bogus", run.Trace);

            // No container or audited system outside audit mode.
            Assert.Equal(1, Agent.Run(Exe, Dir, 60, "/DataCollectionType:Domain").ExitCode);
        }

        // A scope-item run takes no instance lock, so removal goes straight to the service manager
        // (Mono has none: it stops there and the run exits 1).
        [Fact]
        public void AgentRemovalReachesTheServiceManager()
        {
            var run = Agent.Run(Exe, Dir, 60, "/ContainerId:" + Agent.Container, "/AuditSystemId:" + ExchangeSettings.ExchangAuditedSystemGuid,
                "/ScopeItemId:" + Agent.ScopeItem, "/IsRemoveServiceMode");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Removing the agent service [ADCRAgent]", run.Trace);
            Assert.Contains("ServiceController", run.Trace);
        }

        // The container's instance lock is a Global mutex open to everyone: Mono cannot set its
        // access rules, so a container run stops there.
        [Fact]
        public void AContainerRunTakesTheInstanceLockThenRunsTheContainersWorkflow()
        {
            var run = Agent.Run(Exe, Dir, 60, "/ContainerId:" + Agent.Container, "/AuditSystemId:" + ExchangeSettings.ExchangAuditedSystemGuid, "/DataCollectionType:Exchange");
            Assert.Equal(0, run.ExitCode);
            Assert.DoesNotContain("SingleInstance.TryMakeSingleInstance", run.Trace);
            Assert.Contains("Executing ExchSummaryContainerWorkflow", run.Trace);
        }

        [Fact]
        public void ThreadingSettingsComeFromTheContainersNodes()
        {
            Agent.StoreTask(ExchangeSettings.ExchangAuditedSystemGuid, "corp.example.test");
            ThreadPool.GetMaxThreads(out int workers, out int ports);
            try
            {
                ADCRModuleSettingsManager.ApplyContainerThreadingSettings(Agent.Container, ExchangeSettings.ExchangAuditedSystemGuid, out TimeSpan interval);

                Assert.Equal(TimeSpan.FromMinutes(90), interval);
                ThreadPool.GetMaxThreads(out int max, out int _);
                Assert.Equal(64, max);
            }
            finally
            {
                ThreadPool.SetMaxThreads(workers, ports);
            }

            // A container without them keeps the pool and looks a day back.
            ADCRModuleSettingsManager.ApplyContainerThreadingSettings(Guid.NewGuid(), ExchangeSettings.ExchangAuditedSystemGuid, out TimeSpan day);
            Assert.Equal(TimeSpan.FromDays(1), day);
        }

        [Fact]
        public void OnlyExchangeContainersGetAWorkflow()
        {
            var exchange = new AdArguments { ContainerId = Agent.Container, AuditSystemId = ExchangeSettings.ExchangAuditedSystemGuid };
            Assert.IsType<ExchSummaryContainerWorkflow>(WorkflowExecutionFactory.CreateWorkflowManager(exchange, TimeSpan.FromHours(1)));

            var directory = new AdArguments { ContainerId = Agent.Container, AuditSystemId = Ellavan.ADA.ActiveDirectory.ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid };
            Assert.Throws<ArgumentException>(() => WorkflowExecutionFactory.CreateWorkflowManager(directory, TimeSpan.FromHours(1)));
        }

        // The wizard's licence is looked up by the product GUID, a hidden string: the run stops
        // there, after tracing has started, with its error box.
        [Fact]
        public void AuditModeStopsAtTheLicencesHiddenProductGuid()
        {
            // The test's display (Xvfb) shows the box.
            var run = Agent.Run(Exe, Dir, 20, "/IsAuditMode");
            Assert.Contains("Command line: /IsAuditMode", run.Trace);
            Assert.Contains("Program.RunUIModule", run.Trace);
            Assert.Contains("Guid should contain 32 digits", run.Trace);
        }
    }

    [Collection("WinForms")]
    public class AuditWizardTests : StoreFolderTest
    {
        [Fact]
        public void TheWizardOverStoredTasksMovesNextAndBack()
        {
            Agent.StoreTask(Ellavan.ADA.ActiveDirectory.ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid, "corp.example.test");
            List<CTaskInfo> tasks = new TaskInfoConfigServerNewSchemaStorage(new[] { Ellavan.ADA.ActiveDirectory.ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid }).Load();
            Assert.Equal("corp.example.test", tasks.Single().DomainName);
            Assert.Equal(@"CORP\auditor", tasks.Single().DataProcessingAccount.UserName);

            using (var wizard = new WizardForm(tasks, tasks.Single().DomainName, false))
            {
                var exchange = new AalConfigForm();
                var second = new AalConfigForm { Name = "SecondExchangePage" };
                wizard.GetPages().Add(exchange);
                wizard.GetPages().Add(second);
                wizard.GetPages().Add(new AuditResultsForm());
                wizard.Show();
                Application.DoEvents();
                Assert.True(exchange.Visible);

                Buttons(wizard).First(b => b.Name == "btnNext").PerformClick();
                Application.DoEvents();
                Assert.True(second.Visible);
                Assert.False(exchange.Visible);
                Assert.True(wizard.IsDirty);

                Buttons(wizard).First(b => b.Name == "btnBack").PerformClick();
                Application.DoEvents();
                Assert.True(exchange.Visible);
                Assert.False(second.Visible);
            }
        }

        private static IEnumerable<Button> Buttons(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => (c is Button b ? new[] { b } : new Button[0]).Concat(Buttons(c)));
        }
    }

    public class AuditReportTests
    {
        [Fact]
        public void ControllersWithMissingSettingsOrErrorsAreListed()
        {
            var policy = new List<AuditPolicyResult>
            {
                new AuditPolicyResult { DomainController = "dc1", AuditAccountManagement = false, AuditDirectoryServiceAccess = true, ManageAuditingAndSecurityLog = true },
                new AuditPolicyResult { DomainController = "dc2", AuditAccountManagement = true, AuditDirectoryServiceAccess = true, ManageAuditingAndSecurityLog = true },
                new AuditPolicyResult { DomainController = "dc3", FlagException = true, Error = "dc3 unreachable" },
                new AuditPolicyResult { DomainController = "dc4", AuditAccountManagement = true, AuditDirectoryServiceAccess = true, ManageAuditingAndSecurityLog = true }
            };
            var logon = new List<AuditLogonEventsData>
            {
                new AuditLogonEventsData { DomainControllerName = "dc2", AuditLogonEventsSetting = PolicySettingValues.NotDefined },
                new AuditLogonEventsData { DomainControllerName = "dc4", AuditLogonEventsSetting = PolicySettingValues.Success }
            };

            string text = new AuditReport("Corp", policy, logon, new List<DomainControllerAuditData>(), new List<EllaVanError>(), "admin@corp").GetTitle();

            Assert.StartsWith("Corp", text);
            Assert.Contains("Domain Controller – dc1", text);
            Assert.DoesNotContain("dc2", text);
            Assert.Contains("dc3 unreachable", text);
            // Logon events other than No and Not defined are reported.
            Assert.Contains("Domain Controller – dc4", text);
            Assert.Contains("admin@corp", text);
        }
    }
}
