/*
 * Retention switch and day count; Clone builds a new instance and fills it through CopyFrom, which
 * copies both fields from the given object.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public class RetentionSettings
    {
        public bool Enabled { get; set; }
        public int StoreDays { get; set; }

        public void CopyFrom(RetentionSettings smtpSettings)
        {
            this.Enabled = smtpSettings.Enabled;
            this.StoreDays = smtpSettings.StoreDays;
        }

        public RetentionSettings Clone()
        {
            RetentionSettings newObj = new RetentionSettings();

            newObj.CopyFrom(this);

            return newObj;
        }
    }
}
