using System;
using Ellavan.AuditCore;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	/// <summary>
	/// Represents settings for Data Classification Service that queries document storage directly. 
	/// </summary>
	public partial class DcReceiverSettings : IDisposable
	{
		/// <summary>
		/// Represents default settings for Data Classification Service that queries document storage directly. 
		/// </summary>
		public static readonly DcReceiverSettings Default;

		/// <summary>
		/// Null in any field means the setting was not configured; Default leaves every field null.
		/// </summary>
		private readonly IACNode m_node;
		private int? m_documentStoreBatchSize;
		private int? m_documentRemoveBatchSize;
		private int? m_documentSearchBatchSize;
		private double? m_vacuumRatio;
		private TimeSpan? m_emptySourceReadInterval;
		private TimeSpan? m_sourceListUpdateInterval;
		private TimeSpan? m_oldDataRetention;
		private TimeSpan? m_oldDataDeleteInterval;
		private int? m_documentReadPageSize;
		private bool? m_dbExclusiveLock;
		private int? m_documentNameIdSource;
		private double? m_consumeStrategyFactor;
		private int? m_consumeStatsConcurrency;

		/// <summary>
		/// Initializes a new instance of the <see cref="DcReceiverSettings"/> class.
		/// </summary>
		public DcReceiverSettings(IACNode node)
		{
			// A null node throws as soon as LoadSettings reads its first attribute.
			this.m_node = node;
			LoadSettings();
		}

		/// <summary>
		/// Every value in Default is null, so a missing attribute leaves that setting unset rather
		/// than giving it a number.
		/// </summary>
		static DcReceiverSettings()
		{
			Default = new DcReceiverSettings { DocumentStoreBatchSize = null, DocumentRemoveBatchSize = null, DocumentSearchBatchSize = null, VacuumRatio = null, EmptySourceReadInterval = null, SourceListUpdateInterval = null, OldDataRetention = null, OldDataDeleteInterval = null, DocumentReadPageSize = null, DbExclusiveLock = null, DocumentNameIdSource = null, ConsumeStrategyFactor = null, ConsumeStatsConcurrency = null };
		}

		/// <inheritdoc />
		public void Dispose()
		{
			((IDisposable)m_node)?.Dispose();
		}

		private void LoadSettings()
		{
			IACNodeAttribute attr;
			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49761153))) != null)
				DocumentStoreBatchSize = attr.GetInt32();
			else
				DocumentStoreBatchSize = Default.DocumentStoreBatchSize;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49761214))) != null)
				DocumentRemoveBatchSize = attr.GetInt32();
			else
				DocumentRemoveBatchSize = Default.DocumentRemoveBatchSize;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49761248))) != null)
				DocumentSearchBatchSize = attr.GetInt32();
			else
				DocumentSearchBatchSize = Default.DocumentSearchBatchSize;

			// The attribute is a whole percentage clamped to 0 to 100 and stored as a fraction;
			// for example 150 gives 1.0, -5 gives 0.0 and 35 gives 0.35.
			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49761274))) != null)
			{
				var value = attr.GetInt32();
				if (value < 0)
					value = 0;
				else if (value > 100)
					value = 100;
				VacuumRatio = (double)value / 100;
			}
			else
				VacuumRatio = Default.VacuumRatio;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49761264))) != null)
				EmptySourceReadInterval = TimeSpan.FromSeconds(attr.GetInt32());
			else
				EmptySourceReadInterval = Default.EmptySourceReadInterval;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49761034))) != null)
				SourceListUpdateInterval = TimeSpan.FromSeconds(attr.GetInt32());
			else
				SourceListUpdateInterval = Default.SourceListUpdateInterval;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49761065))) != null)
				OldDataRetention = TimeSpan.FromSeconds(attr.GetInt32());
			else
				OldDataRetention = Default.OldDataRetention;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49761092))) != null)
				OldDataDeleteInterval = TimeSpan.FromSeconds(attr.GetInt32());
			else
				OldDataDeleteInterval = Default.OldDataDeleteInterval;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49761152))) != null)
				DocumentReadPageSize = attr.GetInt32();
			else
				DocumentReadPageSize = Default.DocumentReadPageSize;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49763483))) != null)
				DbExclusiveLock = attr.GetBool();
			else
				DbExclusiveLock = Default.DbExclusiveLock;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49763469))) != null)
				DocumentNameIdSource = attr.GetInt32();
			else
				DocumentNameIdSource = Default.DocumentNameIdSource;

			// The attribute is in thousandths, clamped to 0 to 1000; for example 250 gives 0.25
			// and 2000 gives 1.0.
			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49763497))) != null)
			{
				var factor = attr.GetInt32();
				if (factor < 0)
					factor = 0;
				else if (factor > 1000)
					factor = 1000;
				ConsumeStrategyFactor = (double)factor / 1000;
			}
			else
				ConsumeStrategyFactor = Default.ConsumeStrategyFactor;

			if ((attr = m_node.CheckAttribute(ResourceStrings2.GetString(-49763526))) != null)
				ConsumeStatsConcurrency = attr.GetInt32();
			else
				ConsumeStatsConcurrency = Default.ConsumeStatsConcurrency;
		}

		/// <summary>
		/// Gets size of batch to store new documents into document storage.
		/// </summary>
		public int? DocumentStoreBatchSize
		{
			get => m_documentStoreBatchSize;
			private set => m_documentStoreBatchSize = value;
		}

		/// <summary>
		/// Gets size of batch to remove old documents from document storage.
		/// </summary>
		public int? DocumentRemoveBatchSize
		{
			get => m_documentRemoveBatchSize;
			private set => m_documentRemoveBatchSize = value;
		}

		/// <summary>
		/// Gets size of batch for document storage search operations.
		/// </summary>
		public int? DocumentSearchBatchSize
		{
			get => m_documentSearchBatchSize;
			private set => m_documentSearchBatchSize = value;
		}

		/// <summary>
		/// Gets ratio between real space used by documents in document storage and actual space used by these documents.
		/// </summary>
		public double? VacuumRatio
		{
			get => m_vacuumRatio;
			private set => m_vacuumRatio = value;
		}

		/// <summary>
		/// Gets time period between successive calls of empty source reading routine.
		/// </summary>
		public TimeSpan? EmptySourceReadInterval
		{
			get => m_emptySourceReadInterval;
			private set => m_emptySourceReadInterval = value;
		}

		/// <summary>
		/// Gets time period between updates of list of document sources.
		/// </summary>
		public TimeSpan? SourceListUpdateInterval
		{
			get => m_sourceListUpdateInterval;
			private set => m_sourceListUpdateInterval = value;
		}

		/// <summary>
		/// Gets actual document age limit. Older documents will be removed from document storage.
		/// </summary>
		public TimeSpan? OldDataRetention
		{
			get => m_oldDataRetention;
			private set => m_oldDataRetention = value;
		}

		/// <summary>
		/// Gets time period between old documents removal.
		/// </summary>
		public TimeSpan? OldDataDeleteInterval
		{
			get => m_oldDataDeleteInterval;
			private set => m_oldDataDeleteInterval = value;
		}

		/// <summary>
		/// Gets size of reading page used for document storage read operations.
		/// </summary>
		public int? DocumentReadPageSize
		{
			get => m_documentReadPageSize;
			private set => m_documentReadPageSize = value;
		}

		/// <summary>
		/// Gets a value indicating whether to use exclusive lock while patching old data.
		/// </summary>
		public bool? DbExclusiveLock
		{
			get => m_dbExclusiveLock;
			private set => m_dbExclusiveLock = value;
		}

		/// <summary>
		/// Gets a value indicating where to get unique object's name from to assign unique identifier to it.
		/// </summary>
		public int? DocumentNameIdSource
		{
			get => m_documentNameIdSource;
			private set => m_documentNameIdSource = value;
		}

		/// <summary>
		/// Gets factor for consume strategy.
		/// </summary>
		public double? ConsumeStrategyFactor
		{
			get => m_consumeStrategyFactor;
			private set => m_consumeStrategyFactor = value;
		}

		/// <summary>
		/// Gets consume statictics concurrency.
		/// </summary>
		public int? ConsumeStatsConcurrency
		{
			get => m_consumeStatsConcurrency;
			private set => m_consumeStatsConcurrency = value;
		}
	}
}
