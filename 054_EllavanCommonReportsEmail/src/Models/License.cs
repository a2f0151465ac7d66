/*
 * Holds license state for report metadata: an evaluation flag, the days remaining and a compliance
 * flag. Each is written as a child element named after its property.
 */
namespace Ellavan.Common.Reports.Email.Models
{
    public class License
    {
        private bool _isEvaluation;
        private int _daysLeft;
        private bool _isOutOfCompliance;

        public License()
        {
            // This matches the default value of the bool field, so a new instance starts
            // compliant.
            IsOutOfCompliance = false;
        }
        
        public bool IsEvaluation
        {
            get { return _isEvaluation; }
            set { _isEvaluation = value; }
        }

        /// <summary>
        /// There is no range check, so zero or negative values are stored as given.
        /// </summary>
        public int DaysLeft
        {
            get { return _daysLeft; }
            set { _daysLeft = value; }
        }

        public bool IsOutOfCompliance
        {
            get { return _isOutOfCompliance; }
            set { _isOutOfCompliance = value; }
        }
    }
}
