using System;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Plain holder for licence state, filled in by LicenseManager.
    /// </summary>
    internal class License : ILicense
    {
        #region Fields (7) 

        private bool m_isExpired;
        private bool m_isFreeware;
        private bool m_isUnavailable;
        private bool m_isEvaluation;
        private bool m_isOutOfCompliance;
        private string m_licenseType;
        private TimeSpan? m_daysLeft;

        #endregion Fields 

        #region Properties (7) 

        /// <summary>
        /// Gets or sets a value that indicates whether license is expired
        /// </summary>
        public bool IsExpired
        {
            get { return this.m_isExpired; }
            set { this.m_isExpired = value; }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether product is licensed with freeware license
        /// </summary>
        public bool IsFreeware
        {
            get { return this.m_isFreeware; }
            set { this.m_isFreeware = value; }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether license is unavailable
        /// </summary>
        public bool IsUnavailable
        {
            get { return this.m_isUnavailable; }
            set { this.m_isUnavailable = value; }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether license is evaluation
        /// </summary>
        public bool IsEvaluation
        {
            get { return this.m_isEvaluation; }
            set { this.m_isEvaluation = value; }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether product is out of compliance with license
        /// </summary>
        public bool IsOutOfCompliance
        {
            get { return this.m_isOutOfCompliance; }
            set { this.m_isOutOfCompliance = value; }
        }

        /// <summary>
        /// Gets or sets license type
        /// </summary>
        public string LicenseType
        {
            get { return this.m_licenseType; }
            set { this.m_licenseType = value; }
        }

        /// <summary>
        /// Gets of sets days left until expiration for subscription license
        /// </summary>
        public TimeSpan? DaysLeft
        {
            get { return this.m_daysLeft; }
            set { this.m_daysLeft = value; }
        }
        #endregion Properties 
    }
}
