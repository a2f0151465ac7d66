/*
 * Holds the report configuration and two start times for default data collection; both times stay
 * settable after construction.
 */
using System;

using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost
{
	internal class DefaultDataCollectionParameters
	{
		private readonly ReportConfiguration reportConfiguration;
		private DateTime firstStartCollectionTime;
		private DateTime startCollectionTime;

		/// <summary>
		/// Both times keep the DateTime default, DateTime.MinValue, until assigned.
		/// </summary>
		public DefaultDataCollectionParameters()
		{
			reportConfiguration = new ReportConfiguration();
		}

		public DefaultDataCollectionParameters(ReportConfiguration reportConfig, DateTime firstStartCollectionTime)
		{
			if (null == reportConfig)
				throw new ArgumentNullException("reportConfig");

			// The field holds a new ReportConfiguration built from reportConfig, not the caller's
			// instance.
			reportConfiguration = new ReportConfiguration(reportConfig);
			FirstStartCollectionTime = firstStartCollectionTime;
			// The current start time begins equal to the first one. Setting StartCollectionTime
			// later leaves FirstStartCollectionTime unchanged.
			StartCollectionTime = FirstStartCollectionTime;
		}

		public ReportConfiguration ReportConfiguration
		{
			get { return reportConfiguration; }
		}

		public DateTime FirstStartCollectionTime
		{
			get { return firstStartCollectionTime; }
			set { firstStartCollectionTime = value; }
		}

		public DateTime StartCollectionTime
		{
			get { return startCollectionTime; }
			set { startCollectionTime = value; }
		}
	}
}
