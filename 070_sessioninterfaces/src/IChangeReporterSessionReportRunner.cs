using System;

namespace sessioninterfaces
{
    /// <summary>
    /// Builds a report from one or two sessions over a time interval.
    /// </summary>
    public interface IChangeReporterSessionReportRunner
    {
        #region Methods

        /// <summary>
        /// Call before Run; fromInterval and toInterval bound the reported period.
        /// </summary>
        void Initialize(IChangeReporterSession firstSession, IChangeReporterSession secondSession,
            string strReportFilePath, DateTime fromInterval, DateTime toInterval, object providerInnerData);

        void Run();

        /// <summary>
        /// Stop is intended to end a Run that is still in progress.
        /// </summary>
        void Stop();

        #endregion Methods

        #region Properties

        /// <summary>
        /// Read it after Status reports rsFailed.
        /// </summary>
        string errorText { get; }
        SessionReportRunnerStatus Status { get; }

        #endregion Properties
    }
}
