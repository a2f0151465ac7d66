/*
 * Bridges NLog and Common.Logging output into the Windows Installer session log. Each instance
 * sets the current session on MsiLogTarget and disposal clears it, so library logging reaches a
 * session only inside a using block. The first successful initialization in the process adds an
 * MsiLogTarget with a catch-all Trace rule to the NLog configuration and points Common.Logging at
 * NLog. When initialization fails, the flag stays false and the next instance tries again.
 */
using System;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Common.Logging.NLog;
using Microsoft.Deployment.WindowsInstaller;
using NLog.Config;
using Ellavan.Spa.Msi.Diagnostics.NLog;
using NLogTarget = NLog.Targets.Target;

namespace Ellavan.Spa.Install.CustomActions
{
	internal sealed class MsiLogHelper : IDisposable
	{
		private readonly Session session;

		public MsiLogHelper(Session session)
		{
			this.session = session;

			Init(session);
		}

		#region IDisposable Members

		public void Dispose()
		{
			MsiLogTarget.SetCurrentSession(null);
		}

		#endregion

		/// <summary>
		/// Set only after InitCore succeeds; volatile makes the unlocked first check in Init see
		/// the latest value.
		/// </summary>
		private static volatile bool init;
		private static readonly object syncObj = new object();

		private static bool InitCore(Session source)
		{
			try
			{
				source.Log("Initialize common logging configuration.");

				// Extends any existing NLog configuration instead of replacing it, so targets
				// configured elsewhere keep working.
				LoggingConfiguration config = NLog.LogManager.Configuration ?? new LoggingConfiguration();
				AddMsiLogTarget(config, "${longdate} ${logger} ${message} ${onexception:Details\\: ${exception:format=tostring}}", source);
				NLog.LogManager.Configuration = config;
				LogManager.Adapter = new NLogLoggerFactoryAdapter(new System.Collections.Specialized.NameValueCollection());

				source.Log("Common logging configuration was sucessfully updated.");
			}
			catch (Exception ex)
			{
				source.Log("Cannot initailize SharePoint Log system. Details: " + ex);
				return false;
			}
			return true;
		}

		private static void AddMsiLogTarget(NLog.Config.LoggingConfiguration config, string layout, Session source)
		{
			try
			{
				// Skips adding a second target when one is already configured, so repeated setup
				// never duplicates log lines.
				bool hasMsiTarget = config.ConfiguredNamedTargets.Any(i => i is MsiLogTarget);
				if (hasMsiTarget)
				{
					return;
				}

				var msiTarget = new MsiLogTarget();

				try
				{
					msiTarget.Layout = layout;
				}
				catch
				{
					// A target that rejects the layout is disposed before the error is rethrown to
					// the outer catch and logged.
					msiTarget.Dispose();
					throw;
				}

				config.AddTarget("MsiLog", msiTarget);

				// The "*" pattern at Trace level sends every logger's output at every level to the
				// installer log.
				var loggingRule = new LoggingRule("*", NLog.LogLevel.Trace, msiTarget);

				config.LoggingRules.Add(loggingRule);

				source.Log("MsiLogTarget sucessfully added to configuration.");
			}
			catch (Exception ex)
			{
				source.Log(string.Format(CultureInfo.InvariantCulture, "Cannot initialize MsiLogTarget. Details: {0}", ex));
			}
		}

		private void Init(Session source)
		{
			// The session is set before the initialization check, so each instance routes output
			// to its own session even after setup is done.
			MsiLogTarget.SetCurrentSession(source);

			// Double-checked locking: the lock is taken only until one initialization succeeds.
			if (!init)
			{
				lock (syncObj)
				{
					if (!init)
					{
						init = InitCore(source);
					}
				}
			}
		}
	}
}
