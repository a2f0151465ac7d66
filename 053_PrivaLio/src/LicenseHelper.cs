/*
 * Decides whether a product may run as full, evaluation or free, using values kept in the Windows
 * registry and, when allowed, license dialogs. A trial start time is read from a license-path
 * value under the local machine's worked key, falling back to product keys under HKLM and then
 * HKCU; on first run the current ticks are written, and elapsed whole days are compared with a
 * shared 20-day limit. A stored name, count and code are validated by decoding the code's
 * expiration and support-expiration dates and regenerating the code from a hash of name, count and
 * each product code, with a second pass that appends an enterprise suffix to the product codes.
 * The outcome lands in instance fields (evaluation flag, expiration dates, format, generation and
 * expiry flags) that the check methods, the support-warning forms and the day-counting getters
 * read afterwards. GetLicense or CheckLicenseCode must therefore run before those getters return
 * anything but their defaults.
 */
using System;
using System.Data;
using System.Management;
using System.Data.SqlClient;
using System.Web.Services;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Windows.Forms;// MessageBoxButtons
using Microsoft.Win32;
using System.Security.Cryptography;

namespace PrivaLio
{
    /// <summary>
    /// Instance state is shared by every check method: each call to GetLicense, CheckLicenseCode or
    /// a dialog path overwrites the fields, so getters report the most recent check.
    /// </summary>
    public class LicenseHelper
    {
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private TimeSpan _trialElapsed;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _activeProduct;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _productReg;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _productName;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string[] _productCodes;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _showGui;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isCommercial;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isEnterprise;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isNewFormat;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isSupportExpire;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isOldLicenseGeneration;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _supportExpirationWarning;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isLicenseExpired;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isCanceled;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _trialDaysUsed;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _productCode;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isLicenseExpiredSqlcr;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _checkingEnterprise;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly string _licenseRegistryPath = StringLookup.hg(284439372);

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _licenseCount = string.Empty;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _licenseName = string.Empty;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _licenseCode = string.Empty;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.DateTime _licenseExpired = System.DateTime.MinValue;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.DateTime _licenseSupportExpired = System.DateTime.MinValue;

        /// <summary>
        /// Product path under HKLM without the root name; set by the constructors and readable
        /// through pathLicenseHKLM.
        /// </summary>
        public string _pathLicenseHKLM = string.Empty;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isEval = true;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _majVer = -1;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _minVer = -1;

        /// <summary>
        /// Leaves every product field null, so productcodes must be supplied through the
        /// four-argument CheckLicense before any method that reads productcodes[0].
        /// </summary>
        public LicenseHelper()
        {
            _checkingEnterprise = false;
        }
        /// <summary>
        /// Runs the five-argument constructor first, then replaces the path it computed with the
        /// one passed in.
        /// </summary>
        public LicenseHelper(string productreg, string productname, string[] productcodes, bool bShowGUI, bool isCommercial, string pathLicenseHKLM) : this(productreg, productname, productcodes, bShowGUI, isCommercial)
        {
            _pathLicenseHKLM = pathLicenseHKLM;
            _checkingEnterprise = false;
        }

        [Obsolete("Do not use this constructor. Use the one with 5 arguments. (http://bugtracker.example/view.php?id=4148)")]
        public LicenseHelper(string productreg, string productname, string[] productcodes, bool bShowGUI, bool isCommercial)
        {
            // Copies the arguments as given; productcodes is kept by reference, not copied.
            this._productReg = productreg;
            this._productName = productname;
            this._productCodes = productcodes;
            this._showGui = bShowGUI;
            this._isCommercial = isCommercial;

            // The root's own name is removed so the stored path is relative to HKLM; with no
            // worked key the name is empty and the path is just the separator plus productreg.
            _pathLicenseHKLM = this.GetWorkedKeyName(Registry.LocalMachine).Replace(Registry.LocalMachine.Name, string.Empty) + StringLookup.hg(284439318) + productreg;

            _checkingEnterprise = false;
        }      

        /// <summary>
        /// Same as the five-argument constructor but also records a version, so every trial-start
        /// value name gets a suffix; for example MajVer 2 and MinVer 5 append "2", a separator
        /// string and "5".
        /// </summary>
        public LicenseHelper(string productreg, string productname, string[] productcodes, bool bShowGUI, bool isCommercial, int MajVer, int MinVer)
        {
            this._productReg = productreg;
            this._productName = productname;
            this._productCodes = productcodes;
            this._showGui = bShowGUI;
            this._isCommercial = isCommercial;
            this._majVer = MajVer;
            this._minVer = MinVer;

            _pathLicenseHKLM = this.GetWorkedKeyName(Registry.LocalMachine).Replace(Registry.LocalMachine.Name, string.Empty) + StringLookup.hg(284439318) + productreg;

            _checkingEnterprise = false;
        }        

        /// <summary>
        /// Static, so the trial length is shared by every instance; changing it changes trial
        /// checks everywhere in the process.
        /// </summary>
        public static int m_TrialDays = 20;

        public string ProductCode
        {
            get
            {
                return this._productCode;
            }
            set
            {
                this._productCode = value;
            }
        }

        public bool IsLicenseExpiredSQLCR
        {
            get
            {
                return this._isLicenseExpiredSqlcr;
            }
        }

        public string STR_ERR_CANT_ALL_USER_ABOVE_LICENSE_COUNT
        {
            get
            {
                // Returns localized resource text each time it is read rather than a stored value.
                return LocalizedResources.ResourceText072();
            }
        }

        public bool IsOldLicenseGeneration
        {
            get
            {
                return this._isOldLicenseGeneration;
            }
        }

        public string productreg
        {
            get
            {
                return this._productReg;
            }
        }

        public string productname
        {
            get
            {
                return this._productName;
            }
        }

        public string[] productcodes
        {
            get
            {
                return this._productCodes;
            }
        }

        public bool bShowGUI
        {
            get
            {
                return this._showGui;
            }
        }

        public bool isEnterprise
        {
            get
            {
                return this._isEnterprise;
            }
        }

        public bool isCommercial
        {
            get
            {
                return this._isCommercial;
            }
        }

        public string licenseCount
        {
            get
            {
                return this._licenseCount;
            }
        }

        public string licenseName
        {
            get
            {
                return this._licenseName;
            }
        }

        public string licenseCode
        {
            get
            {
                return this._licenseCode;
            }
        }

        public System.DateTime licenseExpired
        {
            get
            {
                return this._licenseExpired;
            }
        }

        public bool bIsNewFormat
        {
            get
            {
                return this._isNewFormat;
            }
        }

        public bool bIsSupportExpire
        {
            get
            {
                return this._isSupportExpire;
            }
        }

        public bool bSupportExpirationWarning
        {
            get
            {
                return this._supportExpirationWarning;
            }
        }

        public System.DateTime licenseSupportExpired
        {
            get
            {
                return this._licenseSupportExpired;
            }
        }

        /// <summary>
        /// Despite the name this is the elapsed trial time computed by GetLicense, not the time
        /// remaining.
        /// </summary>
        public TimeSpan ExpirationTimeSpan
        {
            get
            {
                return this._trialElapsed;
            }
        }

        public bool IsLicenseExpired
        {
            get
            {
                return this._isLicenseExpired;
            }
        }

        public string pathLicenseHKLM
        {
            get
            {
                return this._pathLicenseHKLM;
            }
        }

        public bool IsCanceled
        {
            get
            {
                return this._isCanceled;
            }
        }

        public int MajVer
        {
            get
            {
                return this._majVer;
            }
        }
        public int MinVer
        {
            get
            {
                return this._minVer;
            }
        }

        // for old licensing
        public bool CheckLicense()
        {
            // Calls GetLicense to fill the state, may grant a non-GUI grace for old-generation
            // licenses, then either shows the license dialog (evaluation) or support-expiration
            // forms (full license, new format), and returns whether the product may run.
            LicenseSupportWarningForm expiredForm;
            LicenseSupportWarningForm warningForm;
            bool isLicensed = false;
            isLicensed = GetLicense();
            if (_isEval)
            {
                if (!isLicensed)
                {
                    if (!bShowGUI)
                    {
                        if (IsOldLicenseGeneration)
                        {
                            // Grace path: without a GUI, an old-generation license still runs
                            // while trial days remain; GetDaysLeft returns 0 once the days are
                            // used up, which ends the grace.
                            if (GetDaysLeft() != 0)
                            {
                                isLicensed = true;
                                System.Diagnostics.Trace.TraceInformation(StringLookup.hg(284439806) + IsOldLicenseGeneration.ToString() + StringLookup.hg(284439774) + _isEval.ToString());
                            }
                        }
                    }
                }
            }
            // The dialog result replaces any earlier answer, including the grace granted above.
            if (_isEval) // if true(null/default) then trial else full
            {
                if (bShowGUI)
                {
                    isLicensed = SetLicenseGUI();
                }
            }
            else
            {
                // Product key that holds the license values and the warning flag; it may be null
                // when the key does not exist.
                RegistryKey key = DB_Utils.GetWorkedRegistryKey(DB_Utils.GetShortProductName(productname), string.Empty, false);
                if (key != null)
                {
                    // The stored value is cast to int, so it has to be an integer registry value;
                    // a missing value defaults to 1 and enables warnings.
                    _supportExpirationWarning = ((int)key.GetValue(StringLookup.hg(284439751), 1) == 1);
                }
                else
                {
                    _supportExpirationWarning = false;
                }

                if (_isNewFormat)
                {
                    if (bShowGUI)
                    {
                        bool bGoAhead = true;
                        if (key != null)
                        {
                            bGoAhead = _supportExpirationWarning;
                            key.Close();
                        }

                        // With a product key whose warning flag is off, the forms are skipped and
                        // the licensed result is returned at once; with no key at all the forms
                        // are still shown.
                        if (!bGoAhead) return isLicensed;
                        // Support ended: show the expired form instead of a countdown.
                        if (System.DateTime.Now > this._licenseSupportExpired)
                        {
                            expiredForm = new LicenseSupportWarningForm();
                            // The form's product code comes from _productCode when set, otherwise
                            // from the first entry of productcodes in lower case.
                            if (string.IsNullOrEmpty(_productCode) && productcodes != null && productcodes.Length > 0)
                            {
                                expiredForm.ProductCode = productcodes[0].ToLower(); 
                            }
                            else if (!string.IsNullOrEmpty(_productCode))
                            {
                                expiredForm.ProductCode = _productCode;
                            }
                            if (!string.IsNullOrEmpty(this._productName))
                            {
                                expiredForm.ProductName = this._productName;
                                expiredForm.MessageText = string.Format(LocalizedResources.ResourceText202(), this._productName);
                            }
                            else
                            {
                                expiredForm.MessageText = string.Format(LocalizedResources.ResourceText199(), this._productName);
                            }
                            expiredForm.product_code = this.productreg;
                            expiredForm.ShowDialog();
                        }
                        else
                        {
                            // Example: support ends in 12.6 days, so t.Days is 12 and the warning
                            // shows 12 days; at 45 days nothing is shown.
                            TimeSpan t = this._licenseSupportExpired - System.DateTime.Now;

                            if (t.Days < 30)
                            {
                                warningForm = new LicenseSupportWarningForm();
                                if (string.IsNullOrEmpty(this._productCode) && productcodes != null && productcodes.Length > 0)
                                {
                                    warningForm.ProductCode = productcodes[0].ToLower(); 
                                }
                                else if (!string.IsNullOrEmpty(this._productCode))
                                {
                                    warningForm.ProductCode = this._productCode;
                                }
                                // Less than one full day left (for example 0.4 days) picks the
                                // texts without a day count.
                                if (t.TotalDays < 1)
                                {
                                    if (!string.IsNullOrEmpty(this._productName))
                                    {
                                        warningForm.ProductName = this._productName;
                                        warningForm.MessageText = string.Format(LocalizedResources.ResourceText204(), this._productName);
                                    }
                                    else
                                    {
                                        warningForm.MessageText = LocalizedResources.ResourceText201();
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(this._productName))
                                    {
                                        warningForm.ProductName = this._productName;
                                        warningForm.MessageText = string.Format(LocalizedResources.ResourceText203(), this._productName, t.Days);
                                    }
                                    else
                                    {
                                        warningForm.MessageText = string.Format(LocalizedResources.ResourceText200(), t.Days);
                                    }
                                }
                                warningForm.product_code = this.productreg;
                                warningForm.ShowDialog();
                            }
                        }                        
                    }
                }
            }
            return isLicensed;
        }

        // for new licensing
        public LicenseHelper.LicenseType CheckAndGetLicenseType(out bool IsFull)
        {
            // Expired is the fallback when no branch assigns another type.
            LicenseHelper.LicenseType licenseType = LicenseHelper.LicenseType.Expired;

            // Whether the product counts as commercial is read again through
            // AD_Utils.IsFullVersion, overriding the value the constructor received.
            this._isCommercial = AD_Utils.IsFullVersion(this._productReg);
            // IsFull is assigned here so the early returns below also hand back a value.
            IsFull = this._isCommercial;

            bool hasLicense = false;
            hasLicense = this.GetLicense();
            // A valid full license on a commercial product returns at once after the support
            // warning, without showing the license dialog.
            if (hasLicense)
            {
                if (this._isCommercial && !this._isEval)
                {
                    this.ShowSupportExpirationWarning();
                    return LicenseHelper.LicenseType.Full;
                }
            }

            if (this._showGui)
            {
                // The new license dialog appears for free products and for evaluation state;
                // cancelling it returns Expired without saving anything.
                if (!this._isCommercial || this._isEval)
                {
                    LicenseDialogNew dialog = new LicenseDialogNew(this, true);
                    dialog.ShowDialog();
                    if (dialog.DialogResult == DialogResult.OK)
                    {
                        // An accepted dialog replaces the evaluation flag, commercial flag and the
                        // entered name, count and code, which the branches below then act on.
                        this._isEval = dialog.IsEval;
                        this._isCommercial = dialog.IsFull;
                        this._licenseCode = dialog.LicenseCode;
                        this._licenseCount = dialog.LicenseCount;
                        this._licenseName = dialog.LicenseCompanyName;
                    }
                    else
                    {
                        return LicenseHelper.LicenseType.Expired;
                    }
                }
            }

            if (this._isCommercial)
            {
                if (this._isEval)
                {
                    // For an evaluation, hasLicense comes from GetLicense's trial check, so a
                    // running trial gives Evaluation and an ended one Expired.
                    if (hasLicense)
                        licenseType = LicenseHelper.LicenseType.Evaluation;
                    else
                        licenseType = LicenseHelper.LicenseType.Expired;
                }
                else
                {
                    // A full license taken from the dialog is validated before it is saved, so an
                    // invalid entry never reaches the registry.
                    bool isValid = this.CheckLicenseCode(this._licenseName, this._licenseCount, this._licenseCode, this.productcodes);

                    if (isValid)
                    {
                        this.SaveLicenseCode(this._productReg, this._licenseName, this._licenseCount, this._licenseCode);
                        licenseType = LicenseHelper.LicenseType.Full;
                        ShowSupportExpirationWarning();
                    }
                    else
                    {
                        if (_showGui)
                        {
                            MessageBox.Show(LocalizedResources.ResourceText118(), this.productname, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        licenseType = LicenseHelper.LicenseType.Expired;
                    }
                }
            }
            else
                licenseType = LicenseHelper.LicenseType.Free;

            // The commercial decision is persisted on every path that reaches here, and IsFull is
            // reassigned because the dialog may have changed it.
            AD_Utils.SaveVersion(this._productReg, this._isCommercial);
            IsFull = this._isCommercial;

            return licenseType;
        }

        // for new licensing
        private void ShowSupportExpirationWarning()
        {
            // Only codes decoded in the 24-character format carry a support date, so older codes
            // skip all warnings.
            if (this._isNewFormat)
            {
                RegistryKey key = DB_Utils.GetWorkedRegistryKey(DB_Utils.GetShortProductName(productname), string.Empty, false);
                if (key != null)
                {
                    this._supportExpirationWarning = ((int)key.GetValue(StringLookup.hg(284439751), 1) == 1);
                    // Both the registry flag and the GUI setting must allow it; with no product
                    // key the flag is forced false and nothing is shown.
                    if (this._supportExpirationWarning && this._showGui)
                    {
                        if (System.DateTime.Now > this._licenseSupportExpired)
                        {
                            LicenseSupportWarningForm expiredForm = new LicenseSupportWarningForm();
                            // Unlike CheckLicense, there is no fallback to productcodes when
                            // _productCode is empty.
                            if (!string.IsNullOrEmpty(this._productCode))
                            {
                                expiredForm.ProductCode = this._productCode;
                            }
                            if (!string.IsNullOrEmpty(this._productName))
                            {
                                expiredForm.ProductName = this._productName;
                                expiredForm.MessageText = string.Format(LocalizedResources.ResourceText202(), this._productName);
                            }
                            else
                            {
                                expiredForm.MessageText = string.Format(LocalizedResources.ResourceText199(), this._productName);
                            }
                            expiredForm.product_code = this.productreg;
                            expiredForm.ShowDialog();
                        }
                        else
                        {
                            TimeSpan t = this._licenseSupportExpired - System.DateTime.Now;
                            if (t.Days < 30)
                            {
                                LicenseSupportWarningForm warningForm = new LicenseSupportWarningForm();
                                if (!string.IsNullOrEmpty(this._productCode))
                                {
                                    warningForm.ProductCode = this._productCode;
                                }
                                if (t.TotalDays < 1)
                                {
                                    if (!string.IsNullOrEmpty(this._productName))
                                    {
                                        warningForm.ProductName = this._productName;
                                        warningForm.MessageText = string.Format(LocalizedResources.ResourceText204(), this._productName);
                                    }
                                    else
                                    {
                                        warningForm.MessageText = LocalizedResources.ResourceText201();
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(this._productName))
                                    {
                                        warningForm.ProductName = this._productName;
                                        warningForm.MessageText = string.Format(LocalizedResources.ResourceText203(), this._productName, t.Days);
                                    }
                                    else
                                    {
                                        warningForm.MessageText = string.Format(LocalizedResources.ResourceText200(), t.Days);
                                    }
                                }
                                warningForm.product_code = this.productreg;
                                warningForm.ShowDialog();
                            }
                        }
                    }
                }
                else
                {
                    this._supportExpirationWarning = false;
                }
                // The key is closed only after the warning logic, covering both branches above.
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Shows the support-expiration forms on request; it returns quietly when the product key
        /// is missing or the state is evaluation, and it relies on an earlier check having set
        /// _licenseSupportExpired.
        /// </summary>
        public void ShowSupportExparation()
        {
            // Any exception, including a non-integer warning value, is swallowed so the caller
            // never sees a failure from here.
            try
            {
                RegistryKey key = DB_Utils.GetWorkedRegistryKey(DB_Utils.GetShortProductName(productname), string.Empty, false);
                if (key == null)
                {
                    return;
                }
                _supportExpirationWarning = ((int)key.GetValue(StringLookup.hg(284439751), 1) == 1);
                // The flag is refreshed before this return, so evaluation state still updates
                // _supportExpirationWarning.
                if (_isEval)
                {
                    return;
                }
                if (_supportExpirationWarning)
                {
                    if (System.DateTime.Now > this._licenseSupportExpired)
                    {
                        LicenseSupportWarningForm expiredForm = new LicenseSupportWarningForm();
                        if (!string.IsNullOrEmpty(this._productCode))
                        {
                            expiredForm.ProductCode = this._productCode;
                        }
                        if (!string.IsNullOrEmpty(this._productName))
                        {
                            expiredForm.ProductName = this._productName;
                            expiredForm.MessageText = string.Format(LocalizedResources.ResourceText202(), this._productName);
                        }
                        else
                        {
                            expiredForm.MessageText = string.Format(LocalizedResources.ResourceText199(), this._productName);
                        }
                        expiredForm.product_code = this.productreg;
                        expiredForm.ShowDialog();
                    }
                    else
                    {
                        TimeSpan t = this._licenseSupportExpired - System.DateTime.Now;
                        if (t.Days < 30)
                        {
                            LicenseSupportWarningForm warningForm = new LicenseSupportWarningForm();
                            if (!string.IsNullOrEmpty(this._productCode))
                            {
                                warningForm.ProductCode = this._productCode;
                            }
                            if (t.TotalDays < 1)
                            {
                                if (!string.IsNullOrEmpty(this._productName))
                                {
                                    warningForm.ProductName = this._productName;
                                    warningForm.MessageText = string.Format(LocalizedResources.ResourceText204(), this._productName);
                                }
                                else
                                {
                                    warningForm.MessageText = LocalizedResources.ResourceText201();
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(this._productName))
                                {
                                    warningForm.ProductName = this._productName;
                                    warningForm.MessageText = string.Format(LocalizedResources.ResourceText203(), this._productName, t.Days);
                                }
                                else
                                {
                                    warningForm.MessageText = string.Format(LocalizedResources.ResourceText200(), t.Days);
                                }
                            }
                            warningForm.product_code = this.productreg;
                            warningForm.ShowDialog();
                        }
                    }
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Variant of CheckLicense that uses the new license dialog without its first argument set,
        /// and that skips the old-generation grace; returns whether the product may run.
        /// </summary>
        public bool CheckLicenseTemp()
        {
            bool isLicensed = false;
            isLicensed = GetLicense();
            // Evaluation with a GUI shows the dialog; every other case, including evaluation
            // without a GUI, falls through to the support-warning branch.
            if (_isEval && bShowGUI)
            {
                LicenseDialogNew dialog = new LicenseDialogNew(this, false);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (dialog.IsEval)
                    {
                        // Choosing evaluation in the dialog counts as licensed here without a
                        // trial-days check.
                        isLicensed = true;
                    }
                    else
                    {
                        // All three fields must be filled and must validate; a match also clears
                        // _isEval for later getters.
                        if (!string.IsNullOrEmpty(dialog.LicenseCompanyName) &&
                            !string.IsNullOrEmpty(dialog.LicenseCount) &&
                            !string.IsNullOrEmpty(dialog.LicenseCode) &&
                            CheckLicenseCode(dialog.LicenseCompanyName, dialog.LicenseCount, dialog.LicenseCode, productcodes))
                        {
                            _isEval = false;
                            isLicensed = true;
                            // The registry is written only when the entered values differ from
                            // those GetLicense loaded, which avoids rewriting identical data.
                            if (dialog.LicenseCompanyName != this.licenseName ||
                                dialog.LicenseCount != this.licenseCount ||
                                dialog.LicenseCode != this.licenseCode)
                            {
                                SaveLicenseCode(this.productreg, dialog.LicenseCompanyName, dialog.LicenseCount, dialog.LicenseCode);
                            }
                        }
                        else
                        {
                            MessageBox.Show(LocalizedResources.ResourceText118(), productname, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                }
            }
            else
            {
                RegistryKey key = DB_Utils.GetWorkedRegistryKey(DB_Utils.GetShortProductName(productname), string.Empty, false);

                // A missing key leaves the warning flag false, but as in CheckLicense the forms
                // are still shown in that case.
                _supportExpirationWarning = key != null && ((int)key.GetValue(StringLookup.hg(284439751), 1) == 1);
                
                if (_isNewFormat)
                {
                    if (bShowGUI)
                    {
                        bool bGoAhead = true;
                        if (key != null)
                        {
                            bGoAhead = _supportExpirationWarning;
                            key.Close();
                        }
                        if (!bGoAhead) return isLicensed;
                        if (System.DateTime.Now > this._licenseSupportExpired)
                        {
                            LicenseSupportWarningForm expiredForm = new LicenseSupportWarningForm();
                            if (!string.IsNullOrEmpty(this._productCode))
                            {
                                expiredForm.ProductCode = this._productCode;
                            }
                            if (!string.IsNullOrEmpty(this._productName))
                            {
                                expiredForm.ProductName = this._productName;
                                expiredForm.MessageText = string.Format(LocalizedResources.ResourceText202(), this._productName);
                            }
                            else
                            {
                                expiredForm.MessageText = string.Format(LocalizedResources.ResourceText199(), this._productName);
                            }
                            expiredForm.product_code = this.productreg;
                            expiredForm.ShowDialog();
                        }
                        else
                        {
                            TimeSpan t = this._licenseSupportExpired - System.DateTime.Now;
                            if (t.Days < 30)
                            {
                                LicenseSupportWarningForm warningForm = new LicenseSupportWarningForm();
                                if (!string.IsNullOrEmpty(this._productCode))
                                {
                                    warningForm.ProductCode = this._productCode;
                                }
                                if (t.TotalDays < 1)
                                {
                                    if (!string.IsNullOrEmpty(this._productName))
                                    {
                                        warningForm.ProductName = this._productName;
                                        warningForm.MessageText = string.Format(LocalizedResources.ResourceText204(), this._productName);
                                    }
                                    else
                                    {
                                        warningForm.MessageText = LocalizedResources.ResourceText201();
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(this._productName))
                                    {
                                        warningForm.ProductName = this._productName;
                                        warningForm.MessageText = string.Format(LocalizedResources.ResourceText203(), this._productName);
                                    }
                                    else
                                    {
                                        warningForm.MessageText = string.Format(LocalizedResources.ResourceText200(), t.Days);
                                    }
                                }
                                warningForm.product_code = this.productreg;
                                warningForm.ShowDialog();
                            }
                        }                        
                    }
                }
            }
            return isLicensed;
        }

        /// <summary>
        /// GetLicense runs first because SetLicenseGUI picks its dialog from _isEval and compares
        /// entries with the stored name, count and code; without a GUI nothing is checked and false
        /// is returned.
        /// </summary>
        public bool ChangeLicense()
        {
            bool isLicensed = false;
            if (bShowGUI)
            {
                GetLicense();
                isLicensed = SetLicenseGUI();
            }
            return isLicensed;
        }

        /// <summary>
        /// Same as ChangeLicense except that the parameter, not the stored bShowGUI setting,
        /// decides whether the dialog appears.
        /// </summary>
        public bool ChangeLicense2(bool bShowGUI)
        {
            bool isLicensed = false;
            if (bShowGUI)
            {
                GetLicense();
                isLicensed = SetLicenseGUI();
            }
            return isLicensed;
        }

        /// <summary>
        /// Loads the trial start and stored license, validates the license, and otherwise decides
        /// from trial age; returns true for a valid license or for a trial within m_TrialDays when
        /// no expiration was detected.
        /// </summary>
        public bool GetLicense()
        {
            string installDate = string.Empty;
            try
            {
                // Example: MajVer 3 and MinVer 1 give "3", the separator and "1"; with the default
                // -1 the suffix is empty.
                String versionSuffix = _majVer >= 0 ? _majVer.ToString() + StringLookup.hg(284463886) + _minVer.ToString() : string.Empty;
                // First source is the license path under the local machine's worked key; a
                // SecurityException there is treated as no value.
                if (GetWorkedRootKey(Registry.LocalMachine, false).OpenSubKey(this._licenseRegistryPath.TrimStart(new char[] { '\\' })) != null)
                {
                    installDate = GetWorkedRootKey(Registry.LocalMachine, false).OpenSubKey(this._licenseRegistryPath.TrimStart(new char[] { '\\' })).GetValue(StringLookup.hg(284459595) + productcodes[0] + versionSuffix, string.Empty).ToString() ?? string.Empty;
                }
            }
            catch (System.Security.SecurityException)
            {
                installDate = string.Empty;
            }
            // Values from every source go through AD_Utils.DecodeString, while SaveTrialStart
            // writes them through AD_Utils.EncodeString.
            if (installDate != string.Empty)
            {
                installDate = AD_Utils.DecodeString(installDate);
            }
            else
            {
                // Fallback order: product key under HKLM, then under HKCU, matching the places
                // SaveTrialStartFallback writes to.
                installDate = ReadTrialStart(Registry.LocalMachine);
                if (installDate != string.Empty)
                {
                    installDate = AD_Utils.DecodeString(installDate);
                }
                else
                {
                    installDate = ReadTrialStart(Registry.CurrentUser);
                    if (installDate != string.Empty)
                    {
                        installDate = AD_Utils.DecodeString(installDate);
                    }
                }
            }
            // No value anywhere means first run: the current ticks become the trial start and are
            // saved.
            if (installDate == string.Empty)
            {
                installDate = System.DateTime.Now.Ticks.ToString();
                SaveTrialStart(installDate);
            }
            string name = string.Empty;
            string count = string.Empty;
            string code = string.Empty;

            // The stored name, count and code are copied into the fields even when they fail
            // validation, so the dialogs can show and compare them.
            RegistryKey key = DB_Utils.GetWorkedRegistryKey(DB_Utils.GetShortProductName(productname), string.Empty, false);

            if (key != null)
            {
                name = key.GetValue(StringLookup.hg(284439716), string.Empty).ToString();
                count = key.GetValue(StringLookup.hg(284439702), string.Empty).ToString();
                code = key.GetValue(StringLookup.hg(284439683), string.Empty).ToString();
                key.Close();
                _licenseName = name;
                _licenseCount = count;
                _licenseCode = code;
            }

            // Reset before validation so a previous successful check cannot leak into this one.
            _isEval = true;
            if (!string.IsNullOrEmpty(name) &&
                !string.IsNullOrEmpty(count) &&
                !string.IsNullOrEmpty(code) &&
                CheckLicenseCode(name, count, code, productcodes))
            {
                _isEval = false;
                return true;
            }

            long ticks;
            // Text that is not a tick count gives DateTime.MinValue, which makes the elapsed time
            // huge and the trial ended.
            System.DateTime started = long.TryParse(installDate, out ticks) ? new System.DateTime(ticks) : System.DateTime.MinValue;
            this._trialElapsed = System.DateTime.Now - started;
            this._trialDaysUsed = this._trialElapsed.Days;
            // Example: started 20 days 23 hours ago gives Days 20, still allowed; 21 days gives
            // Days 21 and ends the trial.
            if (this._trialElapsed.Days <= m_TrialDays)
            {
                return !_isLicenseExpired;
            }
            // Ended trials are marked by writing MinValue ticks (0); on later runs that decodes to
            // year 1, so the trial stays over.
            SaveTrialStart(System.DateTime.MinValue.Ticks.ToString());
            return false;
        }

        /// <summary>
        /// Shows the older license dialog (trial or full variant, chosen by _isEval) and returns
        /// whether the product may run; an entered code that validates is saved when it differs
        /// from the stored one.
        /// </summary>
        public bool SetLicenseGUI()
        {
            bool isLicensed = false;
            bs dialog;
            if (_isEval)
            {
                dialog = new bs(this.productname, _trialElapsed);
            }
            else
            {
                dialog = new bs(this);
            }
            dialog.ShowDialog();
            // A false sl marks the call as cancelled and returns false.
            if (dialog.sl)
            {
                _isCanceled = false;

                // When sn is true the result is true with no code check and _isEval unchanged.
                if (dialog.sn)
                {
                    isLicensed = true;
                }
                else if (!string.IsNullOrEmpty(dialog.so) && 
                  !string.IsNullOrEmpty(dialog.sp) &&
                  !string.IsNullOrEmpty(dialog.sq) &&
                  CheckLicenseCode(dialog.so, dialog.sp, dialog.sq, productcodes))
                {
                    _isEval = false;
                    isLicensed = true;
                    // so, sp and sq go into the name, count and code positions of CheckLicenseCode
                    // and SaveLicenseCode.
                    if (dialog.so != this.licenseName ||
                        dialog.sp != this.licenseCount ||
                        dialog.sq != this.licenseCode)
                    {
                        SaveLicenseCode(productreg, dialog.so, dialog.sp, dialog.sq);
                    }
                }
                else
                {
                    string msg = LocalizedResources.ResourceText118();
                    // An old-generation code is refused by CheckLicenseCode even when it matches,
                    // so the message then states the support date instead of the generic error
                    // text.
                    if (IsOldLicenseGeneration)
                    {
                        msg = GetOldLicenseGenerationText(false, this.licenseSupportExpired); 
                    }
                    MessageBox.Show(msg, productname, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            else
            {
                this._isCanceled = true;
            }
            return isLicensed;
        }

        /// <summary>
        /// Builds the old-generation message from the given support date through the three-argument
        /// overload.
        /// </summary>
        public static string GetOldLicenseGenerationText(bool isHTML, System.DateTime supportExpired)
        {
            return GetOldLicenseGenerationText(false, string.Empty, supportExpired);
        }

        /// <summary>
        /// The localized template gets a prefix, the local short date of supportExpired and a
        /// suffix; HTML mode swaps in a different prefix and a suffix formatted with prod_code.
        /// </summary>
        public static string GetOldLicenseGenerationText(bool isHTML, string prod_code, System.DateTime supportExpired)
        {
            string prefix = string.Empty;
            string suffix = StringLookup.hg(284439661);
            if (isHTML)
            {
                prefix = StringLookup.hg(284486614);
                suffix = string.Format(StringLookup.hg(284439632), prod_code);
            }
            return string.Format(
                LocalizedResources.ResourceText157(),
                prefix,
                supportExpired.ToLocalTime().ToShortDateString(),
                suffix
                );
        }

        /// <summary>
        /// Delegates to the overload that uses the fixed boundary date instead of a license date.
        /// </summary>
        public static string GetOldLicenseGenerationText(bool isHTML)
        {
            return GetOldLicenseGenerationText(false, string.Empty);
        }

        public static string GetOldLicenseGenerationText(bool isHTML, string prod_code)
        {
            string prefix = string.Empty;
            string suffix = StringLookup.hg(284439661);
            if (isHTML)
            {
                prefix = StringLookup.hg(284486614);
                suffix = string.Format(StringLookup.hg(284439632), prod_code);
            }
            // Uses the boundary from GetOldGenerationBoundary, so the message is the same for
            // every license.
            System.DateTime supportExpired = GetOldGenerationBoundary();
            return string.Format(
                LocalizedResources.ResourceText157(),
                prefix,
                supportExpired.ToLocalTime().ToShortDateString(),
                suffix
                );
        }

        /// <summary>
        /// Worked key under the given root, opened with an empty subkey name; it may be null.
        /// </summary>
        private RegistryKey GetWorkedRootKey(RegistryKey parentKey, bool writable)
        {
            return DB_Utils.GetWorkedRegistryKey(string.Empty, parentKey, writable);
        }
        /// <summary>
        /// Returns the full registry name of the worked key, including the root name, or an empty
        /// string when the key cannot be opened; SaveTrialStart needs the root name for
        /// Registry.SetValue.
        /// </summary>
        private string GetWorkedKeyName(RegistryKey rootKey)
        {
            string name = string.Empty;
            if (DB_Utils.GetWorkedRegistryKey(string.Empty, rootKey, false) != null)
            {
                name = DB_Utils.GetWorkedRegistryKey(string.Empty, rootKey, false).Name;
            }
            return name;
        }

        /// <summary>
        /// Self-contained check that stores the product settings, then repeats GetLicense's trial
        /// and license logic, showing the older dialog when bShowGUI is set; it does not look at
        /// _isLicenseExpired.
        /// </summary>
        public bool CheckLicense(string productreg, string productname, string[] productcodes, bool bShowGUI)
        {
            this._productReg = productreg;
            this._productName = productname;
            this._productCodes = productcodes;
            this._showGui = bShowGUI;
            this._isCommercial = isCommercial;
            string installDate = string.Empty;
            bool isLicensed = false;

            try
            {
                string versionSuffix = _majVer >= 0 ? _majVer.ToString() + StringLookup.hg(284463886) + _minVer.ToString() : string.Empty;
                // Reads the trial start through DB_Utils with the trimmed license path; a null key
                // here throws NullReferenceException, which is not caught.
                installDate = DB_Utils.GetWorkedRegistryKey(this._licenseRegistryPath.TrimStart(new char[] { '\\' }), Registry.LocalMachine, false).GetValue(StringLookup.hg(284459595) + productcodes[0] + versionSuffix, string.Empty).ToString();
            }
            catch (System.Security.SecurityException)
            {
                installDate = string.Empty;
            }
            if (installDate != string.Empty)
            {
                installDate = AD_Utils.DecodeString(installDate);
            }
            else
            {
                installDate = ReadTrialStart(Registry.LocalMachine);
                if (installDate != string.Empty)
                {
                    installDate = AD_Utils.DecodeString(installDate);
                }
                else
                {
                    installDate = ReadTrialStart(Registry.CurrentUser);
                    if (installDate != string.Empty)
                    {
                        installDate = AD_Utils.DecodeString(installDate);
                    }
                }
            }
            
            if (installDate == string.Empty)
            {
                // no entry means that it's the first start
                installDate = System.DateTime.Now.Ticks.ToString();
                SaveTrialStart(installDate);
            }

            string name = string.Empty;
            string count = string.Empty;
            string code = string.Empty;
            
            RegistryKey key = DB_Utils.GetWorkedRegistryKey(DB_Utils.GetShortProductName(productname), string.Empty, false);
            if (key != null)
            {
                name = key.GetValue(StringLookup.hg(284439716), string.Empty).ToString();
                count = key.GetValue(StringLookup.hg(284439702), string.Empty).ToString();
                code = key.GetValue(StringLookup.hg(284439683), string.Empty).ToString();
                key.Close();
                _licenseName = name;
                _licenseCount = count;
                _licenseCode = code;
            }
            // A valid stored license returns at once and skips the trial and the dialog.
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(count) && !string.IsNullOrEmpty(code) && CheckLicenseCode(name, count, code, productcodes))
            {
                _isEval = false;
                return true;
            }
            else
            {
                // Convert.ToInt64 requires installDate to be decimal ticks; other text throws
                // FormatException instead of ending the trial as in GetLicense.
                DateTime dt = Convert.ToDateTime(new DateTime(Convert.ToInt64(installDate)));
                TimeSpan t = System.DateTime.Now - dt;
                _trialDaysUsed = t.Days;
                // Example: Days 21 with m_TrialDays 20 writes the ended marker; without a GUI the
                // call then returns false.
                if (t.Days > m_TrialDays)
                {
                    //already expired - mark it with DateTime.MinValue as Date
                    DateTime marker = System.DateTime.MinValue;
                    SaveTrialStart(marker.Ticks.ToString());

                    if (!bShowGUI)
                        return false;

                }
                else
                {
                    // Within the trial and without a GUI the product may run without any dialog.
                    if (!bShowGUI)
                        return true;
                }

                // With a GUI the dialog is shown whether or not the trial has ended, and its
                // result decides the return value.
                if (bShowGUI)
                {
                    bs dialog = new bs(productname, t);
                    dialog.ShowDialog();
                    if (dialog.sl)
                    {                        
                            if (dialog.sn)
                            {
                                isLicensed = true;
                            }
                            else if (!string.IsNullOrEmpty(dialog.so) &&
                              !string.IsNullOrEmpty(dialog.sp) &&
                              !string.IsNullOrEmpty(dialog.sq) &&
                              CheckLicenseCode(dialog.so, dialog.sp, dialog.sq, productcodes))
                            {
                                _isEval = false;
                                isLicensed = true;
                                if (dialog.so != this.licenseName ||
                                    dialog.sp != this.licenseCount ||
                                    dialog.sq != this.licenseCode)
                                {
                                    SaveLicenseCode(productreg, dialog.so, dialog.sp, dialog.sq);
                                }
                            }
                            else
                            {
                                MessageBox.Show(LocalizedResources.ResourceText118(), productname, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            }
                    }
                }
                return isLicensed;
            }            
        }

        /// <summary>
        /// Writes an encoded trial-start value under the license path of the local machine's worked
        /// key; Registry.SetValue creates the key when missing.
        /// </summary>
        private void SaveTrialStart(string value)
        {
	        try
			{
				String versionSuffix = _majVer >= 0 ? _majVer.ToString() + StringLookup.hg(284463886) + _minVer.ToString() : string.Empty;
				try
				{
					// The key name must begin with the root name, which GetWorkedKeyName provides;
					// with no worked key the name lacks a root and SetValue throws.
					string keyName = GetWorkedKeyName(Registry.LocalMachine) + _licenseRegistryPath;
					string valueName = StringLookup.hg(284459595) + productcodes[0] + versionSuffix;
					string encoded = AD_Utils.EncodeString(value);
					Registry.SetValue(keyName, valueName, encoded);
				}
				catch (System.Exception ex)
				{
					// Any failure is only traced, along with the key path, so callers continue
					// with the value held in memory.
					System.Diagnostics.Trace.TraceError(StringLookup.hg(284440044) + ex.ToString());
					System.Diagnostics.Trace.WriteLine(GetWorkedKeyName(Registry.LocalMachine) + _licenseRegistryPath);
				}
			}
			catch (System.UnauthorizedAccessException)
			{
			    SaveTrialStartFallback(value);
		    }
		    catch (System.Security.SecurityException)
		    {
		        SaveTrialStartFallback(value);
		    }
        }

        /// <summary>
        /// Writes the encoded trial start to the product key under HKLM, retrying under HKCU when
        /// HKLM refuses access; a failure under HKCU is ignored.
        /// </summary>
        private void SaveTrialStartFallback(string value)
        {
	        // Same subkey that ReadTrialStart reads and that the constructors use for
	        // _pathLicenseHKLM.
	        string subKey = StringLookup.hg(284439318) + productreg;
			String versionSuffix = _majVer >= 0 ? _majVer.ToString() + StringLookup.hg(284463886) + _minVer.ToString() : string.Empty;
			try
			{
				string keyName = GetWorkedKeyName(Registry.LocalMachine) + subKey;
				string valueName = StringLookup.hg(284459595) + productcodes[0] + versionSuffix;
				string encoded = AD_Utils.EncodeString(value);
				Registry.SetValue(keyName, valueName, encoded);
			}
			catch (System.UnauthorizedAccessException)
			{
				try
				{
					// The same value name is used under HKCU so that GetLicense's HKCU fallback
					// finds it.
					string keyName = GetWorkedKeyName(Registry.CurrentUser) + subKey;
					string valueName = StringLookup.hg(284459595) + productcodes[0] + versionSuffix;
					string encoded = AD_Utils.EncodeString(value);
					Registry.SetValue(keyName, valueName, encoded);
				}
				catch
				{
				
				}
			}
			catch (System.Security.SecurityException)
			{
				try
				{
					Registry.SetValue(GetWorkedKeyName(Registry.CurrentUser) + subKey, StringLookup.hg(284459595) + productcodes[0] + versionSuffix, AD_Utils.EncodeString(value));
				}
				catch
				{
				
				}
			}
        }

        /// <summary>
        /// Returns the raw (still encoded) trial-start value from the product key under rootKey, or
        /// an empty string when the key is missing or access is denied.
        /// </summary>
        private string ReadTrialStart(RegistryKey rootKey)
        {
	        string value = string.Empty;
			string path = GetWorkedKeyName(rootKey) + StringLookup.hg(284439318) + productreg;
			try
			{
				RegistryKey key = rootKey.OpenSubKey(path);
				if (key != null)
				{
					string versionSuffix = _majVer >= 0 ? _majVer.ToString() + StringLookup.hg(284463886) + _minVer.ToString() : string.Empty;
					value = key.GetValue(StringLookup.hg(284459595) + productcodes[0] + versionSuffix, string.Empty).ToString();
				}
			}
			catch (System.Security.SecurityException)
			{
				value = string.Empty;
			}
			return value;
        }

        /// <summary>
        /// return 0 if DaysLeft negative
        /// </summary>
        public int GetDaysLeft()
        {
            // Example: 5 days used gives 15 left; 23 days used gives -3, returned as 0.
            if (m_TrialDays - this._trialDaysUsed < 0)
            {
                return 0;
            }
            return m_TrialDays - this._trialDaysUsed;
        }

        /// <summary>
        /// Reports the flag as of the last check; before any check it is true.
        /// </summary>
        public bool IsEval()
        {
            return _isEval;
        }

        public string GetActiveProduct()
        {
            return _activeProduct;
        }

        /// <summary>
        /// Builds a new array with the enterprise suffix added to each code; the caller's array is
        /// left untouched.
        /// </summary>
        private string[] AppendEnterprisePostfix(string[] codes)
        {
	        string[] result = new string[codes.Length];
	        for (int i = 0; i < codes.Length; i++)
	        {
	            result[i] = codes[i] + EnterprisePostfix();
	        }
	        return result;
        }

        /// <summary>
        /// Validates against the suffixed product codes through CheckLicenseCode, which also
        /// updates the expiry and format fields.
        /// </summary>
        public bool CheckEnterpriseLicense(string name, string count, string code, string[] productcodes)
        {
            return CheckLicenseCode(name, count, code, AppendEnterprisePostfix(productcodes));
        }

        /// <summary>
        /// Diagnostic twin of CheckLicenseCode: records the inputs, decoded dates, each regenerated
        /// code and the match result as formatted lines instead of returning a verdict.
        /// </summary>
        public List<string> CheckLicenseCode_Tracing(string name, string count, string code, string[] productcodes)
        {
            List<string> lines = new List<string>();
            bool found = false;
            lines.Add(string.Format(StringLookup.hg(284439989), StringLookup.hg(284465794), name));
            lines.Add(string.Format(StringLookup.hg(284439989), StringLookup.hg(284439975), count));
            lines.Add(string.Format(StringLookup.hg(284439989), StringLookup.hg(284439963), string.Join(StringLookup.hg(284460241), productcodes)));

            try
            {
                string expiration = DecodeExpirationDate(code);
                lines.Add(string.Format(StringLookup.hg(284439989), StringLookup.hg(284439940), expiration));
                try
                {
                    // Expiration is traced but does not stop the search; only a match sets found
                    // to true.
                    if (!CheckExpirationDate(expiration))
                    {
                        found = false;
                    }
                }
                catch
                {
                }
                // Only 24-character codes carry a support date and are compared; 20-character
                // codes are listed but never match.
                if (code.Length == 24)
                {
                    string supportExpiration = DecodeSupportExpirationDate(code);
                    lines.Add(string.Format(StringLookup.hg(284439989), StringLookup.hg(284439925), supportExpiration));
                    try
                    {
                        CheckSupportExpirationDate(supportExpiration);
                    }
                    catch
                    {

                    }
                    // Stops at the first matching product and stores it as _activeProduct; there
                    // is no enterprise retry here.
                    foreach (string product in productcodes)
                    {
                        string generated = GenerateLicenseCode2(name, count, product, expiration, supportExpiration);
                        lines.Add(string.Format(StringLookup.hg(284439989), StringLookup.hg(284439908), generated));
                        if (string.Compare(generated, code) == 0)
                        {
                            this._activeProduct = product;
                            found = true;
                            break;
                        }
                    }
                }
            }
            catch
            {

            }
            lines.Add(string.Format(StringLookup.hg(284439989), StringLookup.hg(284439890), found));
            return lines;
        }

        /// <summary>
        /// Returns true only when the code is unexpired, matches a product (directly or with the
        /// enterprise suffix) and is not old generation; as side effects it sets the expiration,
        /// support, format and generation fields.
        /// </summary>
        public bool CheckLicenseCode(string name, string count, string code, string[] productcodes)
        {
            bool found = false;
            bool notExpired = false;
            try
            {
                // A malformed code throws here, leaving notExpired false, so it is reported as
                // expired below.
                string expiration = DecodeExpirationDate(code);
                notExpired = CheckExpirationDate(expiration);
                // Recorded before the match, so it reflects the date even when no product matches.
                this._isLicenseExpiredSqlcr = !notExpired;
                // 24 Base64 characters decode to 18 bytes: 6 characters of expiration, 6 of
                // support expiration and the remainder from the hash.
                if (code.Length == 24)
                {
                    string supportExpiration = DecodeSupportExpirationDate(code);
                    this.CheckSupportExpirationDate(supportExpiration);
                    // The first product whose regenerated code equals the stored one wins.
                    foreach (string product in productcodes)
                    {
                        if (string.Compare(GenerateLicenseCode2(name, count, product, expiration, supportExpiration), code) == 0)
                        {
                            this._activeProduct = product;
                            found = true;
                            this._isEnterprise = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, including the 32-bit-only check in GenerateLicenseCode2, are traced
                // and leave found false.
                System.Diagnostics.Trace.TraceWarning(StringLookup.hg(284439875) + e.ToString());              
            }
            // The recursive call sees the guard set and skips this block, so only one enterprise
            // retry happens; _isEnterprise then takes the retry's result.
            if (!found && !_checkingEnterprise)
            {
                _checkingEnterprise = true;
                found = CheckEnterpriseLicense(name, count, code, productcodes);
                _isEnterprise = found;
                _checkingEnterprise = false;
            }
            // Expiration is decided after the enterprise retry, so an expired or unreadable code
            // returns false whatever matched.
            if (!notExpired)
            {
                _isLicenseExpired = true;
                return false;
            }
            // A matching old-generation code is refused here; SetLicenseGUI shows the
            // old-generation message in that case.
            return (found && !IsOldLicenseGeneration);
        }

        /// <summary>
        /// Suffix added to each product code for the enterprise check.
        /// </summary>
        public string EnterprisePostfix()
        {
            return StringLookup.hg(284439823);
        }

        /// <summary>
        /// Parses six characters as two-digit month, day and year and stores the result in
        /// _licenseExpired; returns false once it is past.
        /// </summary>
        private bool CheckExpirationDate(string exp)
        {
            // Example: "123126" gives month 12, day 31, and a year made from a fixed prefix plus
            // "26"; non-digits throw FormatException and an invalid date throws
            // ArgumentOutOfRangeException.
            DateTime mylicenseExpired = new DateTime(Convert.ToInt32(StringLookup.hg(284439815) + exp.Substring(4, 2)), Convert.ToInt32(exp.Substring(0, 2)), Convert.ToInt32(exp.Substring(2, 2)));
            this._licenseExpired = mylicenseExpired;
            // The date is midnight at the start of that day, so the license already counts as
            // expired during its last listed day, for example at 09:00.
            if (System.DateTime.Now > mylicenseExpired)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the support date in the same month-day-year layout, marks the code as new format
        /// and sets the support-expiry and old-generation flags; the return value is always true
        /// when parsing succeeds.
        /// </summary>
        private bool CheckSupportExpirationDate(string support_exp)
        {
            this._isNewFormat = true;
            DateTime supportExpired = new DateTime(Convert.ToInt32(StringLookup.hg(284439815) + support_exp.Substring(4, 2)), Convert.ToInt32(support_exp.Substring(0, 2)), Convert.ToInt32(support_exp.Substring(2, 2)));
            this._licenseSupportExpired = supportExpired;
            if (System.DateTime.Now > supportExpired)
            {
                this._isSupportExpire = true;
            }
            else if ((_licenseSupportExpired - System.DateTime.Now).Days < 30)
            {
                // Fewer than 30 whole days left also sets the flag, for example 29.9 days, which
                // truncates to 29.
                this._isSupportExpire = true;
            }
            // Support ending before the boundary marks the code as old generation; on or after it
            // clears the flag.
            if (GetOldGenerationBoundary() > this._licenseSupportExpired)
            {
                this._isOldLicenseGeneration = true;
            }
            else
            {
                this._isOldLicenseGeneration = false;
            }
            return true;
        }

        /// <summary>
        /// Boundary date for old-generation codes, read as UTC file time from localized resource
        /// text.
        /// </summary>
        private static DateTime GetOldGenerationBoundary()
        {
            long fileTime;
            // When the text does not parse, fileTime stays 0, the file-time epoch, so no support
            // date falls before it.
            long.TryParse(LocalizedResources.ResourceText063(), out fileTime);
            return DateTime.FromFileTimeUtc(fileTime);
        }

        /// <summary>
        /// Base64-decodes the code, XORs each byte with a fixed constant into a character and
        /// returns the first 6; too short or invalid Base64 input throws.
        /// </summary>
        private string DecodeExpirationDate(string code)
        {
            string expired = string.Empty;
            byte[] toBeDecoded = System.Convert.FromBase64String(code);
            foreach (byte b in toBeDecoded)
            {
                expired += ((char)(b ^ 0x23));
            }
            return expired.Substring(0, 6);
        }

        /// <summary>
        /// Same decoding as DecodeExpirationDate, returning characters 6 to 11; codes shorter than
        /// 12 decoded bytes throw.
        /// </summary>
        private string DecodeSupportExpirationDate(string code)
        {
            string support_exp = string.Empty;
            byte[] toBeDecoded = System.Convert.FromBase64String(code);
            foreach (byte b in toBeDecoded)
            {
                support_exp += ((char)(b ^ 0x23));
            }
            return support_exp.Substring(6, 6);
        }

        /// <summary>
        /// Builds the 20-character code form: expiration text followed by the decimal hash of name,
        /// count and product, each character XORed with the fixed constant, then Base64-encoded and
        /// cut.
        /// </summary>
        public string GenerateLicenseCode(string name, string count, string product, string time)
        {
            string str = name + count + product;
            // The hash text may start with a minus sign and holds up to 11 characters.
            str = str.GetHashCode().ToString();
            str = time + str;
            byte[] byTmp = new byte[str.Length];
            long i = 0;
            foreach (char ch in str)
            {
                byTmp[i] = (byte)(ch ^ 0x23);
                i += 1;
            }
            str = System.Convert.ToBase64String(byTmp);
            // Example: 6 date characters plus an 11-character hash make 17 bytes, 24 Base64
            // characters, of which 20 are kept.
            return str.Substring(0, 20);
        }

        /// <summary>
        /// Builds the 24-character code form used by CheckLicenseCode: expiration, support
        /// expiration and hash text, XORed and Base64-encoded.
        /// </summary>
        public string GenerateLicenseCode2(string name, string count, string product, string time, string sptime)
        {
	        string str = name + count + product;
			// string.GetHashCode gives different results in 32-bit and 64-bit processes, so
			// regeneration runs only when pointers are 4 bytes; otherwise this throws and
			// CheckLicenseCode treats the code as unmatched.
			if (System.IntPtr.Size != 4)
			{
				throw new PlatformNotSupportedException();
			}
			str = str.GetHashCode().ToString();
			str = time + sptime + str;
			long i;
			byte[] byTmp;

			byTmp = new byte[str.Length];
			i = 0;
			foreach (char ch in str)
			{
				byTmp[i] = (byte)(ch ^ 0x23);
				i += 1;				
			}
			str = System.Convert.ToBase64String(byTmp);
			// Example: 12 date characters plus an 11-character hash give 23 bytes and 32 Base64
			// characters, cut to 24; at least 16 bytes are needed for Substring not to throw.
			return str.Substring(0, 24);
        }

        /// <summary>
        /// Writes name, count and code to the product key, creating it if needed, and updates the
        /// cached fields only when the key is available.
        /// </summary>
        public void SaveLicenseCode(string productreg, string name, string count, string code)
        {
            RegistryKey key = DB_Utils.GetOrCreateWorkedRegistryKey(DB_Utils.GetShortProductName(productname), string.Empty);
            if (key != null)
            {               
                key.SetValue(StringLookup.hg(284439716), name);
                key.SetValue(StringLookup.hg(284439702), count);
                key.SetValue(StringLookup.hg(284439683), code);
                // Saving a license also turns support warnings back on.
                key.SetValue(StringLookup.hg(284439751), 1);
                key.Close();
                _licenseName = name;
                _licenseCount = count;
                _licenseCode = code;
            }
        }

        /// <summary>
        /// Returns a support-expiration text for the given title, empty unless both the warning
        /// flag and the support-expiry flag are set.
        /// </summary>
        public string GenSupportExpireInfo(string productTitle)
        {
            string message = string.Empty;
            if (bSupportExpirationWarning)
            {
                if (bIsSupportExpire)
                {
                    if (System.DateTime.Now > this.licenseSupportExpired)
                    {
                        message = string.Format(LocalizedResources.ResourceText199(), productTitle);
                    }
                    else
                    {
                        TimeSpan t = this.licenseSupportExpired - System.DateTime.Now;
                        if (t.Days < 30)
                        {
                            if (t.TotalDays < 1)
                            {
                                message = LocalizedResources.ResourceText201();
                            }
                            else
                            {
                                message = string.Format(LocalizedResources.ResourceText200(), t.Days);
                            }
                        }
                    }
                    // The fixed string from StringLookup is appended whenever the flags allow,
                    // even when no message text was chosen above.
                    message += StringLookup.hg(284486614);
                }
            }
            return message;
        }

        /// <summary>
        /// Days left in the trial (never below 0) during evaluation, otherwise whole days until
        /// license expiration, which turns negative once it is more than a day past.
        /// </summary>
        public int GetDaysLicenseLeft()
        {
            int daysLeft;
            if (IsEval())
            {
                daysLeft = m_TrialDays - this._trialDaysUsed >= 0 ? m_TrialDays - this._trialDaysUsed : 0;
            }
            else
            {
                // TimeSpan.Days truncates toward zero: 2.7 days left gives 2 and 0.5 days past
                // gives 0.
                daysLeft = (licenseExpired - System.DateTime.Now).Days;
            }
            return daysLeft;
        }

        /// <summary>
        /// Like GetDaysSupportLeft but reports -1 for the first day after support ended, which
        /// truncation would otherwise turn into 0; evaluation always gives 0.
        /// </summary>
        public int GetDaysSupportLeftNew()
        {
            int daysLeft = 0;
            if (!IsEval())
            {
                TimeSpan ts = licenseSupportExpired - System.DateTime.Now;
                // Example: 5 hours past gives Days 0, returned as -1; 30 hours past gives -1
                // directly; 50 hours past gives -2.
                if (ts < new TimeSpan(0, 0, 0, 0))
                {
                    if (ts.Days == 0)
                    {
                        daysLeft = -1;
                        return daysLeft;
                    }
                }
                daysLeft = ts.Days;
            }
            return daysLeft;
        }

        /// <summary>
        /// Plain truncated day count, so up to one day after support ended it still returns 0;
        /// evaluation always gives 0.
        /// </summary>
        public int GetDaysSupportLeft()
        {
            int daysLeft = 0;
            if (!IsEval())
            {
                daysLeft = (licenseSupportExpired - System.DateTime.Now).Days;
            }
            return daysLeft;
        }

        /// <summary>
        /// Removes the stored name, count and code from the product key opened writable; the
        /// warning flag stays, and false means the key could not be opened.
        /// </summary>
        public bool DeleteLicense()
        {
            RegistryKey regKey = DB_Utils.GetWorkedRegistryKey(DB_Utils.GetShortProductName(productname), string.Empty, true);

            if (regKey != null)
            {
                // DeleteValue throws ArgumentException when a value is missing, so a key lacking
                // any of the three values stops the deletion partway.
                regKey.DeleteValue(StringLookup.hg(284439716));
                regKey.DeleteValue(StringLookup.hg(284439702));
                regKey.DeleteValue(StringLookup.hg(284439683));
                regKey.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Result of CheckAndGetLicenseType: Free for non-commercial products, Evaluation for a
        /// running trial, Full for a validated code, Expired otherwise, including a cancelled
        /// dialog.
        /// </summary>
        public enum LicenseType
        {
            Free,
            Evaluation,
            Full,
            Expired
        }
    }
}
