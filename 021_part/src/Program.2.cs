/*
 * Runs the process entry point: it parses the command-line arguments, may take a named
 * single-instance lock, and then removes an agent, runs an audit pass followed by a wizard UI,
 * collects one scope item with a per-system workflow, or runs a container-wide workflow. The modes
 * share static state: ShowErrorDialogs decides whether a failure that reaches Main shows a message
 * box or ends the process with code 1, and the singleInstance field is created by the lock check
 * and disposed in Main's finally. The singletons for settings, registry nodes and connection
 * factories are initialized before the execution managers that use them run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Tracing;
using Ellavan.ADA.Common.Registry;
using Ellavan.Common.Services.Threading;
using SCMLib.StateInTime.Library.Common.Threading;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.AAL;
using AgentsHelper = Ellavan.ADA.Common.AgentsHelper;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ConfigFileEngine;
using Ellavan.ADA.GroupPolicy;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Exchange.Workflow;
using Ellavan.ADA.GroupPolicy.Workflow;

internal static class Program
{
	public static bool IsDebugMode = false;
	/// <summary>
	/// Starts false, so an argument or lock failure ends the process with code 1 and no dialog;
	/// only audit mode turns it on.
	/// </summary>
	public static bool ShowErrorDialogs = false;

	/// <summary>
	/// Set by TriggerSingleInstanceIfRequired and disposed in Main's finally, so the lock is held
	/// for the whole run.
	/// </summary>
	private static SingleInstance singleInstance = null;

	[System.STAThread]
	[SuppressMessage("Microsoft.Security", "CA2126:TypeLinkDemandsRequireInheritanceDemands", Justification = "SecurityCritical methods shoud noy be used inside user scheduled task.")]
	[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "AAL - justification")]
	[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "N/A")]
	[SuppressMessage("Microsoft.Security", "CA2136:TransparencyAnnotationsShouldNotConflict", Justification = "critical static constructor in transparent methods is admittable as we doesn't use elevation of security permissions")]
	[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "N/A")]
	static private void Main(string[] args)
	{
		AdArguments Settings;
		bool resultOfSingleInstance = false;

		try
		{
			// Registered before any other work so that exceptions on other threads are traced; the
			// handler does not stop termination.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			bool parsingFailed = (!AdArgumentsParser.TryParse(args, out Settings));
			if (parsingFailed)
			{
				throw new Exception(StringLookup.fi(2068687201));
			}

			// True means the lock was not taken and this run must not go on; exit code 0 treats
			// that as a normal outcome.
			resultOfSingleInstance = TriggerSingleInstanceIfRequired(Settings);
			if (resultOfSingleInstance)
			{
				Environment.Exit(0);
			}

			bool removeSvc = Settings.IsRemoveServiceMode;

			if (removeSvc == true)
			{
				// Remove-service mode sets up placeholder connection factories and hands the raw
				// arguments to the agent remover, skipping every executor.
				InitializationManager.InitializeDummySingletonAdConnectionFactories(Settings.ContainerId, Settings.AuditSystemId, Settings.ScopeItemId);
				var AgentRemoceExecutor = new AgentsHelper.AgentRemover();
				AgentRemoceExecutor.PerformAction(args);

				return;
			}

			// Begin of execution.
			RunExecutors(Settings, args);

		}
		catch (Exception ex)
		{
			// The message box gets only the prefixed message, while the trace also carries the
			// stack trace.
			string msg = StringLookup.fi(2068687546) + ex.Message;
			string trMsg = msg + StringLookup.fi(2068687422) + ex.StackTrace + StringLookup.fi(2068687422);
			Trace.TraceInformation(trMsg);

			bool showDialogs = ShowErrorDialogs;

			// Dialogs appear only after audit mode has set ShowErrorDialogs; in every other case a
			// failure ends the process with exit code 1.
			if (showDialogs)
			{
				MessageBox.Show(msg, LocalizedResources.ol(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				Environment.Exit(1);
			}
		}
		finally
		{
			singleInstance?.Dispose();
		}
	}

	/// <summary>
	/// Chooses a run mode from the parsed settings; the tracing manager built first is the outer
	/// manager, and the mode-specific managers are added to it before it runs.
	/// </summary>
	private static void RunExecutors(AdArguments Settings, string[] args)
	{
		TracingExecutionManager workerExecutionManager = new TracingExecutionManager(args, Settings.AuditSystemId, Settings.ContainerId, Settings.ScopeItemId, Settings.ScopeItemName, null);

		bool isAuditMode = Settings.IsAuditMode;

		if (isAuditMode == true)
		{
			// Audit mode runs interactively, so later failures surface as dialogs rather than a
			// silent exit.
			ShowErrorDialogs = true;
			workerExecutionManager.Execute();
			// The UI starts only after the tracing manager's Execute has returned.
			RunUIModule(args);
		}
		else
		{
			// Main execution.
			InitializationManager.InitializeOmitListManager(Settings.ContainerId, Settings.AuditSystemId);

			// A non-empty ScopeItemId selects the collection of a single scope item; an empty one
			// runs the container-wide workflow.
			bool singleMode = Settings.ScopeItemId != Guid.Empty;

			if (singleMode == true)
			{
				// Caps the pool at 10 worker and 10 completion-port threads and keeps 5 of each
				// ready; the boolean results are not checked, so a rejected limit leaves the pool
				// as it was.
				ThreadPool.SetMaxThreads(10, 10);
				ThreadPool.SetMinThreads(5, 5);

				// The settings, registry node and super settings singletons are set up before the
				// workflow and the connection factories below are created.
				InitializeSingletonContainers(Settings);

				ScopeItemWorkflowExecutionManager scopeItemWorkflowExecutionManager = null;

				// The audit system id is compared with one looked-up GUID to pick the Exchange
				// workflow, then with another to pick the group policy workflow.
				bool isExchange = Settings.AuditSystemId.Equals(new Guid(StringLookup.fi(2068687398)));

				if (isExchange == true)
				{
					scopeItemWorkflowExecutionManager = new ExchangeScopeItemWorkflow(Settings.ContainerId, Settings.ScopeItemId, Settings.ErrorFileName);
				}
				else
				{
					bool isGroupPolicy = Settings.AuditSystemId.Equals(new Guid(StringLookup.fi(2068687437)));

					if (isGroupPolicy == true)
					{
						scopeItemWorkflowExecutionManager = new GroupPolicyScopeItemWorkflow(Settings.ContainerId,
							Settings.ScopeItemId, Settings.ErrorFileName, Settings.IncrementalUpdateRequired);
					}
				}

				workerExecutionManager.AddExecutionManager(scopeItemWorkflowExecutionManager);

				InitializationManager.InitializeSingletonAdConnectionFactories(Settings.ContainerId, Settings.AuditSystemId, Settings.ScopeItemId, true);

				// The connection manager is given the tracing manager that now holds the
				// scope-item workflow; using disposes it even when Execute throws.
				using (var connectionExecutionManager = new ConnectionExecutionManager(Settings.ScopeItemName, workerExecutionManager))
				{
					try
					{
						connectionExecutionManager.Execute();
					}
					catch (Exception ex)
					{
						// The failure is written as NotCompleted_Error only when the error file
						// already exists, and is then rethrown so that Main still traces it and
						// chooses between dialog and exit code.
						if (File.Exists(Settings.ErrorFileName))
						{
							string message = StringLookup.fi(2068687760) + Settings.ScopeItemName + StringLookup.fi(2068678277) + ex.Message;
							IpcWorkflowResultStatusClient err_client = new IpcWorkflowResultStatusClient(Settings.ErrorFileName);
							err_client.SetStatus(WorkflowComponentStatus.NotCompleted_Error, message);
						}
						throw;
					}
					finally
					{
						// PowerShell sessions are released on success and on failure alike, before
						// the connection manager is disposed.
						Singleton<AALValidPowerShellSessionCreator>.Instance.ReleaseAllConnections();
					}
				}
			}
			else
			{
				TimeSpan waitInterval;
				// Applies the container's threading settings and yields the wait interval that the
				// workflow factory needs.
				ADCRModuleSettingsManager.ApplyContainerThreadingSettings(Settings.ContainerId, Settings.AuditSystemId, out waitInterval);

				IExecutionManager executionManager = WorkflowExecutionFactory.CreateWorkflowManager(Settings, waitInterval);

				workerExecutionManager.AddExecutionManager(executionManager);

				workerExecutionManager.Execute();
			}
		}
	}

	/// <summary>
	/// Each singleton is set up for the scope item name; the super settings also depend on the data
	/// collection type.
	/// </summary>
	private static void InitializeSingletonContainers(AnalyzerArguments Settings)
	{
		Singleton<AdminAuditLogSettingsManager>.Instance.Initialize(Settings.ScopeItemName);
		Singleton<RegistryKeysManager>.Instance.InitializeMORegistryNode(Settings.ScopeItemName);
		Singleton<SuperSettings>.Instance.Initialize(Settings.ScopeItemName, Settings.DataCollectionType);

		PrintRegistryNodes(Settings.ScopeItemName);
	}

	/// <summary>
	/// Traces the scope item's registry nodes; a failure there is only logged as a warning, so the
	/// collection goes on.
	/// </summary>
	private static void PrintRegistryNodes(string moName)
	{
		Singleton<RegistryKeysManager>.Instance.InitializeMORegistryNode(moName);
		try
		{
			Trace.TraceInformation(StringLookup.fi(2068687783), moName);
			RegistryTracer.TraceRegistryNodes();
		}
		catch (Exception ex)
		{
			Trace.TraceWarning(StringLookup.fi(2068687857), ex);
		}
	}

	private static void RunUIModule(string[] args)
	{
		// Without a valid license for the looked-up GUID, only an error message box is shown and
		// no UI starts.
		if (new Ellavan.AuditCoreHelpers.LicenseHelper.LicenseVerifier().CheckLicense(new Guid(StringLookup.fi(2068687622))))
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// Task infos are loaded together for the Active Directory, Exchange and group policy
			// audited systems.
			var taskInfoConfigServerStorage = new TaskInfoConfigServerNewSchemaStorage(new List<Guid> { ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid, ExchangeSettings.ExchangAuditedSystemGuid, GroupPolicySettings.GroupPolicyAuditedSystemGuid });
			var taskInfoList = taskInfoConfigServerStorage.Load();

			Trace.TraceInformation(StringLookup.fi(2068687661));

			// start UI
			int autorunTaskId = -1;
			string domainName = null;
			// The autorun id is read only when there are at least two arguments and one of them
			// contains the marker text; the id always comes from the second argument from its
			// eighth character on, so a seven-character prefix followed by 42 yields 42, and
			// non-numeric text makes Convert.ToInt32 throw, which Main catches.
			if (args.Length > 1)
			{
				foreach (string argument in args)
				{
					if (argument.IndexOf(StringLookup.fi(2068687731)) != -1)
					{
						string taskId = args[1].Substring(7);
						autorunTaskId = Convert.ToInt32(taskId);
					}
				}
			}

			// The domain comes from the first loaded task, or stays null when none were loaded.
			domainName = taskInfoList.FirstOrDefault()?.DomainName;

			// check tracing level in registry
			bool traceLevel = Shared_Methods.GetTraceLevelFromReg();

			WizardForm mainForm = new WizardForm(taskInfoList, domainName, traceLevel);

			if (mainForm != null)
			{
				// The pages are added in this order, which is the order the wizard holds them in.
				mainForm.GetPages().Add(new DomainSelectionForm());
				mainForm.GetPages().Add(new AuditPolicyForm());
				mainForm.GetPages().Add(new ObjectLevelAuditForm());
				mainForm.GetPages().Add(new AuditConflictsDialog());
				mainForm.GetPages().Add(new AalConfigForm());
				mainForm.GetPages().Add(new AuditResultsForm());

				// With no autorun id the wizard runs as the application's main window; otherwise
				// the id is used as a raw window handle that owns a modal dialog.
				if (autorunTaskId == -1)
				{
					Application.Run(mainForm);
				}
				else
				{
					IntPtr ptrAutorunTaskId = new IntPtr(autorunTaskId);

					using (WindowHandleHolder hwnd = new WindowHandleHolder())
					{
						hwnd.SetHandle(ptrAutorunTaskId);
						mainForm.ShowDialog(hwnd);
						// ShowDialog does not dispose the form when it closes, unlike the main
						// form of Application.Run, so it is disposed here.
						mainForm.Dispose();
					}
				}
			}
		}
		else
		{
			MessageBox.Show(LocalizedResources.qx(), LocalizedResources.ol(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Logs the sender and the full exception text, then whether the runtime is terminating.
	/// </summary>
	static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		Trace.TraceError(StringLookup.fi(2068687717) + sender.ToString() + Environment.NewLine + e.ExceptionObject.ToString());
		Trace.TraceInformation(e.IsTerminating.ToString());
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types")]
	private static bool TriggerSingleInstanceIfRequired(AdArguments Settings)
	{
		bool analyzerOrConnectionMode = Settings.ScopeItemId != Guid.Empty || Settings.IsAuditMode;

		if (analyzerOrConnectionMode == true)
		{
			return false;
		}

		// The lock name is formatted from the container and audit system ids, so only runs for the
		// same pair exclude each other; it is kept in the static field so that Main disposes it.
		SingleInstance tempSingleInstance = new SingleInstance(string.Format(StringLookup.fi(2068685976), Settings.ContainerId, Settings.AuditSystemId));
		singleInstance = tempSingleInstance;

		// Full or domain collection waits with no time limit for the running instance to
		// finish. Other collection types give up at once, and not getting the instance makes
		// this run exit.
		if (Settings.DataCollectionType == DataCollectionType.Domain
			|| Settings.DataCollectionType == DataCollectionType.All)
		{
			return !singleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
		}
		return !singleInstance.TryMakeSingleInstance(TimeSpan.Zero);
	}

	/// <summary>
	/// Presents a raw handle as an IWin32Window owner for ShowDialog and closes that handle with
	/// CloseHandle when disposed.
	/// </summary>
	private sealed class WindowHandleHolder : System.Windows.Forms.IWin32Window, System.IDisposable
	{
		[System.Runtime.InteropServices.DllImport("Kernel32", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
		extern private static bool CloseHandle(System.IntPtr handle);

		/// <summary>
		/// Guards Dispose so that CloseHandle runs at most once and the handle is zeroed
		/// afterwards.
		/// </summary>
		private bool _Disposed = false;
		private System.IntPtr _Handle;

		public System.IntPtr Handle
		{
			get { return _Handle; }
		}

		public void SetHandle(System.IntPtr handler)
		{
			this._Handle = handler;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (this._Disposed == false)
			{
				CloseHandle(this._Handle);
				this._Handle = IntPtr.Zero;
				this._Disposed = true;
			}
		}
	}
}
