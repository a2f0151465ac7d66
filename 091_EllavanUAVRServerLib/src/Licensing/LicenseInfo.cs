/*
 * Reads license state once from the configuration server's licenses node and exposes it as
 * properties for licensing checks. The constructor fetches the node, then derives the collector's
 * license record and the compliance flag from it. Most properties are computed on each read from
 * that cached record. A null limit or date is reported as int.MaxValue, meaning unlimited.
 */
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.UAVR.ConfigServer;
using sessioninterfaces;
using System;
using System.Globalization;
using UAVR.ServerLib;

namespace Ellavan.UAVR.ServerLib.Licensing
{
    public class LicenseInfo
    {
        private readonly ILicenseInfo _licenseInfo;
        private readonly bool _isOutOfCompliance;

        public LicenseInfo()
        {
            // The node is disposed when this block ends, so both values are taken while it is
            // still open.
            using (var node = ConfigServerFactory.GetInstance().RetrieveByPath(Ellavan.Common.AuditCore.ConfigurationServer.Constants.LicensesNodePath))
            {
                _licenseInfo = LicenseUtils.GetLicenseInfo(node, ConfigurationModel.ConfigSettingsConstants.CollectorGuid);
                _isOutOfCompliance = LicenseUtils.IsOutOfCompliance(node);
            }
        }

        public bool IsOutOfCompliance 
        {
            get { return _isOutOfCompliance; }
        }

        public bool IsEval 
        {
            get { return LicenseUtils.IsEvaluation(_licenseInfo); }
        }

        public bool IsUnavaiable
        {
            get { return LicenseUtils.IsUnavailable(_licenseInfo); }
        }

        public bool IsValid
        {
            // Valid means neither expired nor unavailable; evaluation status plays no part here.
            get { return !LicenseUtils.IsExpired(_licenseInfo) && !IsUnavaiable; }
        }

        public int LicenseDaysLeft
        {
            get 
            { 
                var left = LicenseUtils.DaysLeft(_licenseInfo);
                // A null span from DaysLeft means no expiry and maps to int.MaxValue;
                // TimeSpan.Days truncates, so 1 day 20 hours gives 1.
                return left == null ? int.MaxValue : ((TimeSpan)left).Days;
            }
        }

        public int SupportDaysLeft
        {
            get 
            {
                if (_licenseInfo.MaintenanceExpirationDate == null)
                    return int.MaxValue;
                // The stored date is moved to local time to match DateTime.Now; an expiry 3.5 days
                // ahead gives 3, and a past date clamps to 0.
                int days = ((DateTime)_licenseInfo.MaintenanceExpirationDate).ToLocalTime().Subtract(DateTime.Now).Days;
                return days < 0 ? 0 : days;
            }
        }

        public bool IsComputerLicenseExceeded
        {
            get { return false; }
        }

        public string ComputerLicenseViolationMessage
        {
            get
            {
                return LicenseComputerCount.ToString(CultureInfo.InvariantCulture);
            }
        }

        public int ActualComputerCount
        {
            get
            {
                string productCode = ProductInfo.ProductCode;
                // The counter is built with a selector that takes each collection's Count.
                var counter = new LicensedItemsCounter(cc => cc.Count);
                return LicEnforcementHelper.GetActualItemsForCompCollections(productCode, counter);
            }
        }

        public int LicenseComputerCount
        {
            get 
            { 
                // A null count means no computer limit, reported as int.MaxValue.
                return _licenseInfo.LicenseCount == null ? int.MaxValue : (int)_licenseInfo.LicenseCount;
            }
        }

        public string Type
        {
            get { return _licenseInfo.Type; }
        }
    }
}
