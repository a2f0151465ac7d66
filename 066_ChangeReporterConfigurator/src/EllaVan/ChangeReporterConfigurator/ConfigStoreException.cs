#pragma warning disable SA1649

namespace EllaVan.ChangeReporterConfigurator
{
	using System;
	using System.Diagnostics;

	using Ellavan.AuditCore;

	using EllaVan.ChangeReporterConfigurator.Resources;

	/// <summary>
	/// Represents errors that occur in configuration store.
	/// </summary>
	[Serializable]
	public sealed partial class ConfigStoreException : Exception
	{
		/// <summary>
		/// Throws configurator exception.
		/// </summary>
		/// <param name="hrx">Cause of exception.</param>
		public static void Throw(Hrx hrx)
		{
			var message = hrx.Message;

			// Only these two HRESULT codes get the message about being unable to load the audit
			// core server. Any other code keeps the original Hrx message.
			if (hrx.ErrorCode == -2147219963 || hrx.ErrorCode == -2147220221)
			{
				message = string.Format(ConfiguratorResource.CannotLoadAuditCoreServerMessage, hrx.Message);
			}

			// The full Hrx, including its stack trace, is traced before the wrapped exception is
			// thrown.
			Trace.TraceError(hrx.ToString());

			throw new ConfigStoreException(message, hrx);
		}
	}
}
