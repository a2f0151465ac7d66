using System;
using System.Diagnostics;

namespace PrivaLio
{
    /// <summary>
    /// Class providing user-friendly texts for license related warning and error messages.
    /// </summary>
    public class UserFriendlyLicense
    {
        /// <summary>
        /// Available types of objects being counted by license (i.e. AD Users, File Servers, etc.)
        /// </summary>
        public enum TypeOfCountedItems { ADUsers };

        /// <summary>
        /// Makes user-friendly message in plain text (to be used in console interfaces etc.)
        /// for the license error.
        /// Checks if the license is valid or in evaluation mode.
        /// </summary>
        /// <param name="lh">LicenseHelper object containing current license</param>
        /// <returns>User-friendly warning about license error (non-empty if error was detected)</returns>
        public string LicenseError(LicenseHelper lh)
        {
            string msg = String.Empty;
            // A failed check starts from a generic message, then swaps in a more specific one for
            // an old licence generation or an expired licence.
            if (!lh.CheckLicense())
            {
                Trace.TraceWarning(StringLookup.hg(284531364));
                msg = LocalizedResources.ResourceText132();
                if (lh.IsOldLicenseGeneration)
                    // if old license is revealed
                    msg = LicenseHelper.GetOldLicenseGenerationText(false, lh.licenseSupportExpired);
                else
                    // or if expired license is revealed
                    if (lh.IsLicenseExpired)
                        msg = LocalizedResources.ResourceText127();
            }
            else
            {
                // License is valid, checking if commercial licensing option is enabled,
                // and it's the only case when we need to look for notifications:
                if (lh.isCommercial)
                {
                    // If it's evaluation version, we need to show remaining days.
                    // Otherwise we have to check for support expiration:
                    if (lh.IsEval())
                    {
                        // The resource text is formatted with the days left as {0}; a format
                        // string missing that placeholder simply omits the number.
                        string evalWarning = String.Format(LocalizedResources.ResourceText130(), lh.GetDaysLeft());
                        if (!String.IsNullOrEmpty(evalWarning)) msg = evalWarning;
                    }
                    else
                    {
                        // An empty result keeps msg empty, so a valid non-evaluation licence gives
                        // an empty string unless support is due.
                        string supportWarning = SupportWarning(lh);
                        if (!String.IsNullOrEmpty(supportWarning)) msg = supportWarning;
                    }
                }
            }
            return msg;
        }

        /// <summary>
        /// Makes user-friendly message in HTML (to be used in HTML reports) for the license error.
        /// Checks if the license is expired or in evaluation mode.
        /// </summary>
        /// <param name="lh">LicenseHelper object containing current license</param>
        /// <returns>User-friendly warning about license error (non-empty if error was detected)</returns>
        public string LicenseErrorHTML(LicenseHelper lh, string productCode)
        {
            string msg = String.Empty;
            // Unlike the plain-text version, this branch depends only on IsLicenseExpired, not
            // CheckLicense, so the inner expiry check below always passes and the generic text at
            // the top is always replaced.
            if (lh.IsLicenseExpired)
            {
                Trace.TraceWarning(StringLookup.hg(284531364));
                msg = LocalizedResources.ResourceText133();
                if (lh.IsOldLicenseGeneration)
                    // if old license is revealed
                    msg = LicenseHelper.GetOldLicenseGenerationText(true, productCode, lh.licenseSupportExpired);
                else
                    // or if expired license is revealed
                    if (lh.IsLicenseExpired)
                    msg = LocalizedResources.ResourceText128();
                // The message is wrapped in the same fixed prefix and suffix as the HTML count
                // warning.
                msg = StringLookup.hg(284531341) + msg + StringLookup.hg(284531319);
            }
            else
            {
                // License is valid, checking if commercial licensing option is enabled,
                // and it's the only case when we need to look for notifications:
                if (lh.isCommercial)
                {
                    // If it's evaluation version, we need to show remaining days.
                    // Otherwise we have to check for support expiration:
                    if (lh.IsEval())
                    {
                        // productCode is passed as {1}, so the HTML resource can use it, for
                        // example in a link.
                        string evalWarning = String.Format(LocalizedResources.ResourceText131(), lh.GetDaysLeft(), productCode);
                        if (!String.IsNullOrEmpty(evalWarning)) msg = evalWarning;
                    }
                    else
                    {
                        string supportWarning = SupportWarningHTML(lh, productCode);
                        if (!String.IsNullOrEmpty(supportWarning)) msg = supportWarning;
                    }
                }
            }
            return msg;
        }

        /// <summary>
        /// Makes user-friendly message in plain text (to be used in console interfaces etc.)
        /// for the license warning.
        /// The purpose of this method is to notify the number of objects found by collecting 
        /// info systems is greater than the number of licensed items (i.e. AD accounts, file servers).
        /// </summary>
        /// <param name="lh">LicenseHelper object containing current license</param>
        /// <param name="itemType">Type of objects being counted (user accounts, file servers)</param>
        /// <param name="totalItems">Total number of items found by collecting info system</param>
        /// <returns>User-friendly warning about license error (non-empty if error was detected)</returns>
        public string LicenseWarning(LicenseHelper lh, TypeOfCountedItems itemType, int totalItems)
        {
            string msg = String.Empty;
            int licensedItems;
            // trying to parse the license count as number (to compare with total number of found items):
            if (Int32.TryParse(lh.licenseCount, out licensedItems))
            {
                // Only a strict excess warns: 100 licensed and 100 found gives nothing, 101 found
                // does.
                if (totalItems > licensedItems)
                    // license error is revealed... generating message...
                    if (itemType == TypeOfCountedItems.ADUsers)
                        msg = String.Format(LocalizedResources.ResourceText077(), licensedItems, totalItems);
            }
            return msg;
        }

        /// <summary>
        /// Makes user-friendly message in HTML (to be used in HTML reports) for the license warning.
        /// The purpose of this method is to notify the number of objects found by collecting 
        /// info systems is greater than the number of licensed items (i.e. AD accounts, file servers).
        /// </summary>
        /// <param name="lh">LicenseHelper object containing current license</param>
        /// <param name="itemType">Type of objects being counted (user accounts, file servers)</param>
        /// <param name="totalItems">Total number of items found by collecting info system</param>
        /// <returns>User-friendly warning about license error (non-empty if error was detected)</returns>
        public string LicenseWarningHTML(LicenseHelper lh, TypeOfCountedItems itemType, int totalItems, string productCode)
        {
            string msg = String.Empty;
            int licensedItems;
            // trying to parse the license count as number (to compare with total number of found items):
            if (Int32.TryParse(lh.licenseCount, out licensedItems))
            {
                if (totalItems > licensedItems)
                {
                    // license error is revealed... generating message...
                    if (itemType == TypeOfCountedItems.ADUsers)
                        msg = String.Format(LocalizedResources.ResourceText076(), licensedItems, totalItems, productCode);
                    // Sits outside the item-type check, so any item type other than ADUsers still
                    // gets the wrapper around an empty message.
                    msg = StringLookup.hg(284531341) + msg + StringLookup.hg(284531319);
                }
            }
            return msg;
        }
        /// <summary>
        /// Makes user-friendly message in plain text (to be used in console interfaces etc.)
        /// for the support warning.
        /// The purpose of this method is to notify that (standard) support is going to expire soon.
        /// </summary>
        /// <param name="lh">LicenseHelper object containing current license</param>
        /// <returns>User-friendly warning about license error (non-empty if error was detected)</returns>
        public string SupportWarning(LicenseHelper lh)
        {
            string supportWarning = String.Empty;
            // No warning unless both flags are set, however close the expiry date is.
            if (lh.bSupportExpirationWarning && lh.bIsSupportExpire)    // both flags must be TRUE
            {
                if (DateTime.Now > lh.licenseSupportExpired)
                    supportWarning = LocalizedResources.ResourceText137();
                else
                {
                    // The gap is measured from local time, and Days truncates: 29 days 23 hours
                    // counts as 29, so it is below 30 and warns.
                    TimeSpan supportExpiresIn = lh.licenseSupportExpired - DateTime.Now;
                    // if less than 30 days remaining
                    if (supportExpiresIn.Days < 30)
                    {
                        // Under one full day left, a separate "today" text is used instead of "0
                        // days".
                        if (supportExpiresIn.TotalDays < 1)
                            supportWarning = LocalizedResources.ResourceText141();
                        else
                            supportWarning = String.Format(LocalizedResources.ResourceText139(), supportExpiresIn.Days);
                    }
                }
            }
            return supportWarning;
        }

        /// <summary>
        /// Makes user-friendly message in HTML (to be used in HTML reports) for the support warning.
        /// The purpose of this method is to notify that (standard) support is going to expire soon.
        /// </summary>
        /// <param name="lh">LicenseHelper object containing current license</param>
        /// <returns>User-friendly warning about license error (non-empty if error was detected)</returns>
        public string SupportWarningHTML(LicenseHelper lh, string productCode)
        {
            string supportWarning = String.Empty;
            if (lh.bSupportExpirationWarning && lh.bIsSupportExpire)    // both flags must be TRUE
            {
                if (DateTime.Now > lh.licenseSupportExpired)
                    supportWarning = String.Format(LocalizedResources.ResourceText138(), productCode);
                else
                {
                    // Same thresholds as the plain-text version: under 30 whole days warns, and
                    // under one day uses the separate text.
                    TimeSpan supportExpiresIn = lh.licenseSupportExpired - DateTime.Now;
                    // if less than 30 days remaining
                    if (supportExpiresIn.Days < 30)
                    {
                        if (supportExpiresIn.TotalDays < 1)
                            supportWarning = String.Format(LocalizedResources.ResourceText142(), productCode);
                        else
                            supportWarning = String.Format(LocalizedResources.ResourceText140(), supportExpiresIn.Days, productCode);
                    }
                }
            }
            return supportWarning;
        }
    }
}
