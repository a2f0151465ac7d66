using System;
using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.Configuration;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	/// <summary>
	/// Represents configuration of data classification feature. 
	/// </summary>
	public partial class DataClassificationConfig : IDisposable
	{
		/// <summary>
		/// Represents default data classification configuration.
		/// </summary>
		public static readonly DataClassificationConfig Default;

		/// <summary>
		/// Represents disabled data classification configuration.
		/// </summary>
		public static readonly DataClassificationConfig Disabled;

		private readonly IACNode m_node;
		private bool m_enabled;
		private bool m_useRestApi;
		private TimeSpan m_errorsDelay;
		private RestApiDcReceiverSettings m_restApiDcReceiverSettings;
		private DcReceiverSettings m_dcReceiverSettings;
		private ClassificationPatchSettings m_classificationPatchSettings;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataClassificationConfig"/> class.
		/// </summary>
		/// <param name="node">A <see cref="IACNode"/> containing data classification configuration.</param>
		public DataClassificationConfig(IACNode node)
		{
			// The node must be present and carry the expected element name; any other node is
			// rejected before settings are read.
			if (node == null)
				throw new ArgumentNullException(ResourceStrings2.GetString(-49761010));
			if (node.Name != ResourceStrings2.GetString(-49761021))
				throw new ArgumentException(ResourceStrings2.GetString(-49762247) + node.Name);
			m_node = node;
			// Reads the settings once here; later changes to the node are not picked up.
			LoadSettings();
		}

		/// <summary>
		/// Default is built with the private parameterless constructor, so it has no node, and
		/// LoadSettings falls back to its values.
		/// </summary>
		static DataClassificationConfig()
		{
			// Default waits 43200 seconds, which is 12 hours, between attempts after an error.
			Default = new DataClassificationConfig { Enabled = true, UseRestApi = false, ErrorsDelay = TimeSpan.FromSeconds(43200), RestApiDcReceiverSettings = RestApiDcReceiverSettings.Default, DcReceiverSettings = null, ClassificationPatchSettings = ClassificationPatchSettings.Default };
			// Disabled sets only Enabled; the other settings keep their type defaults, so the
			// receiver and patch settings are null.
			Disabled = new DataClassificationConfig { Enabled = false };
		}

		/// <summary>
		/// Releases resources used by configuration.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)m_node)?.Dispose();
			// Where an attribute was missing, these settings can be the shared Default instances,
			// so disposing this config also disposes the objects held by Default.
			RestApiDcReceiverSettings?.Dispose();
			DcReceiverSettings?.Dispose();
			ClassificationPatchSettings?.Dispose();
		}

		/// <summary>
		/// Each setting comes from its attribute or child node when present, otherwise from
		/// Default, so Default must be fully built before any instance loads.
		/// </summary>
		private void LoadSettings()
		{
			IACNodeAttribute attr;
			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49767371))) != null)
				Enabled = attr.GetBool();
			else
				Enabled = Default.Enabled;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49760775))) != null)
				UseRestApi = attr.GetBool();
			else
				UseRestApi = Default.UseRestApi;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49760824))) != null)
				ErrorsDelay = TimeSpan.FromSeconds(attr.GetInt32());
			else
				ErrorsDelay = Default.ErrorsDelay;

			IACNode childNode;
			if ((childNode = m_node.CheckChildByName(ResourceStrings2.GetString(-49760806))) != null)
				RestApiDcReceiverSettings = new RestApiDcReceiverSettings(childNode.CloneNode(true));
			else
				RestApiDcReceiverSettings = Default.RestApiDcReceiverSettings;

			if ((childNode = m_node.CheckChildByName(ResourceStrings2.GetString(-49760838))) != null)
				DcReceiverSettings = new DcReceiverSettings(childNode.CloneNode(true));
			else
				DcReceiverSettings = Default.DcReceiverSettings;

			if ((childNode = m_node.CheckChildByName(ResourceStrings2.GetString(-49760867))) != null)
				ClassificationPatchSettings = new ClassificationPatchSettings(childNode.CloneNode(true));
			else
				ClassificationPatchSettings = Default.ClassificationPatchSettings;
		}

		/// <summary>
		/// Gets a value indicating whether data classification feature is enabled. 
		/// </summary>
		public bool Enabled
		{
			get { return m_enabled; }
			private set { m_enabled = value; }
		}

		/// <summary>
		/// Gets a value indicating whether event data classification service must use Data Classification REST 
		/// API method or access document storage directly.
		/// </summary>
		public bool UseRestApi
		{
			get => m_useRestApi;
			private set => m_useRestApi = value;
		}

		/// <summary>
		/// Gets the time period to wait before next attempt in case of error.
		/// </summary>
		public TimeSpan ErrorsDelay
		{
			get => m_errorsDelay;
			private set => m_errorsDelay = value;
		}

		/// <summary>
		/// Gets settings for data classification service that uses Data Classification REST API.
		/// </summary>
		public RestApiDcReceiverSettings RestApiDcReceiverSettings
		{
			get => m_restApiDcReceiverSettings;
			private set => m_restApiDcReceiverSettings = value;
		}

		/// <summary>
		/// Gets settings for data classification service that queries document storage directly.
		/// </summary>
		public DcReceiverSettings DcReceiverSettings
		{
			get => m_dcReceiverSettings;
			private set => m_dcReceiverSettings = value;
		}

		/// <summary>
		/// Gets settings for patching old data by classification information.
		/// </summary>
		public ClassificationPatchSettings ClassificationPatchSettings
		{
			get => m_classificationPatchSettings;
			private set => m_classificationPatchSettings = value;
		}
	}
}
