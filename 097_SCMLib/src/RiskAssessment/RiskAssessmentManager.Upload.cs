using System;

namespace SCMLib.RiskAssessment
{
    public partial class RiskAssessmentManager
    {
        /// <summary>
        /// Stores a results document in its plan's results file with the time of the attempt and
        /// its status: Uploaded once written, Failed when the file cannot be written (the callers
        /// queue it again), NotUploaded while uploads are off.
        /// </summary>
        private void UploadRiskResults(RiskResultsKeeper keeper)
        {
            keeper.RiskResults.UploadTime = DateTime.UtcNow;
            if (!this.allowUpload)
            {
                keeper.RiskResults.UploadStatus = UploadStatus.NotUploaded;
                this.trace.TraceInformation($"{keeper.FileName} for {keeper.MonitoringPlan} monitoring plan has not been uploaded: upload is off.");
                return;
            }

            try
            {
                this.settings.GetMonitoringPlanHome(keeper.MonitoringPlan, true);
                keeper.RiskResults.UploadStatus = UploadStatus.Uploaded;
                this.SaveRiskResultsToFile(keeper.FileName, keeper.RiskResults);
                this.trace.TraceInformation($"{keeper.FileName} for {keeper.MonitoringPlan} monitoring plan has been uploaded.");
            }
            catch (Exception ex)
            {
                keeper.RiskResults.UploadStatus = UploadStatus.Failed;
                this.trace.TraceWarning($"Upload of {keeper.FileName} for {keeper.MonitoringPlan} monitoring plan failed. {ex.Message}");
            }
        }
    }
}
