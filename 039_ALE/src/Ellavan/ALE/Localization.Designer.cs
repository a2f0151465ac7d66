namespace Ellavan.ALE
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Localization {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ellavan.ALE.Localization", typeof(Localization).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

		public static string EllavanWebsiteLink
        {
            get 
            {
                return ResourceManager.GetString("EllavanWebsiteLink", resourceCulture);
            }
        }

		public static string HelpCenterLink
        {
            get 
            {
                return ResourceManager.GetString("HelpCenterLink", resourceCulture);
            }
        }

		public static string AcceptButtonName
        {
            get 
            {
                return ResourceManager.GetString("AcceptButtonName", resourceCulture);
            }
        }

		public static string AccountIsNotExist
        {
            get 
            {
                return ResourceManager.GetString("AccountIsNotExist", resourceCulture);
            }
        }

		public static string AdminIsDisabled
        {
            get 
            {
                return ResourceManager.GetString("AdminIsDisabled", resourceCulture);
            }
        }

		public static string AdminIsLocked
        {
            get 
            {
                return ResourceManager.GetString("AdminIsLocked", resourceCulture);
            }
        }

		public static string AdminWatermarkText
        {
            get 
            {
                return ResourceManager.GetString("AdminWatermarkText", resourceCulture);
            }
        }

		public static string BackButtonName
        {
            get 
            {
                return ResourceManager.GetString("BackButtonName", resourceCulture);
            }
        }

		public static string BetaText
        {
            get 
            {
                return ResourceManager.GetString("BetaText", resourceCulture);
            }
        }

		public static string CurrentAccountSelection
        {
            get 
            {
                return ResourceManager.GetString("CurrentAccountSelection", resourceCulture);
            }
        }

		public static string CurrentUserIsDisabled
        {
            get 
            {
                return ResourceManager.GetString("CurrentUserIsDisabled", resourceCulture);
            }
        }

		public static string CurrentUserIsLockedout
        {
            get 
            {
                return ResourceManager.GetString("CurrentUserIsLockedout", resourceCulture);
            }
        }

		public static string CustomAccountSelection
        {
            get 
            {
                return ResourceManager.GetString("CustomAccountSelection", resourceCulture);
            }
        }

		public static string Day
        {
            get 
            {
                return ResourceManager.GetString("Day", resourceCulture);
            }
        }

		public static string ExamineAllDCs
        {
            get 
            {
                return ResourceManager.GetString("ExamineAllDCs", resourceCulture);
            }
        }

		public static string ExamineButtonName
        {
            get 
            {
                return ResourceManager.GetString("ExamineButtonName", resourceCulture);
            }
        }

		public static string ExaminerSelectionToolTip
        {
            get 
            {
                return ResourceManager.GetString("ExaminerSelectionToolTip", resourceCulture);
            }
        }

		public static string ExaminerTitle
        {
            get 
            {
                return ResourceManager.GetString("ExaminerTitle", resourceCulture);
            }
        }

		public static string ExamingRangeError
        {
            get 
            {
                return ResourceManager.GetString("ExamingRangeError", resourceCulture);
            }
        }

		public static string ExaminingGroupSettings
        {
            get 
            {
                return ResourceManager.GetString("ExaminingGroupSettings", resourceCulture);
            }
        }

		public static string ExaminingRangeDaysTitle
        {
            get 
            {
                return ResourceManager.GetString("ExaminingRangeDaysTitle", resourceCulture);
            }
        }

		public static string ExaminingRangeTitle
        {
            get 
            {
                return ResourceManager.GetString("ExaminingRangeTitle", resourceCulture);
            }
        }

		public static string ExaminingStopped
        {
            get 
            {
                return ResourceManager.GetString("ExaminingStopped", resourceCulture);
            }
        }

		public static string ExaminingStoppedByErrorTitle
        {
            get 
            {
                return ResourceManager.GetString("ExaminingStoppedByErrorTitle", resourceCulture);
            }
        }

		public static string ExaminingStoppedTitle
        {
            get 
            {
                return ResourceManager.GetString("ExaminingStoppedTitle", resourceCulture);
            }
        }

		public static string FailedLicenseVerifying
        {
            get 
            {
                return ResourceManager.GetString("FailedLicenseVerifying", resourceCulture);
            }
        }

		public static string FoundErrors
        {
            get 
            {
                return ResourceManager.GetString("FoundErrors", resourceCulture);
            }
        }

		public static string HelpCenter
        {
            get 
            {
                return ResourceManager.GetString("HelpCenter", resourceCulture);
            }
        }

		public static string HelpProductImprovement
        {
            get 
            {
                return ResourceManager.GetString("HelpProductImprovement", resourceCulture);
            }
        }

		public static string InvalidLicense
        {
            get 
            {
                return ResourceManager.GetString("InvalidLicense", resourceCulture);
            }
        }

		public static string InvalidLicenseText
        {
            get 
            {
                return ResourceManager.GetString("InvalidLicenseText", resourceCulture);
            }
        }

		public static string InvalidNameFormat
        {
            get 
            {
                return ResourceManager.GetString("InvalidNameFormat", resourceCulture);
            }
        }

		public static string InvalidPassword
        {
            get 
            {
                return ResourceManager.GetString("InvalidPassword", resourceCulture);
            }
        }

		public static string InvalidSymbolsInName
        {
            get 
            {
                return ResourceManager.GetString("InvalidSymbolsInName", resourceCulture);
            }
        }

		public static string LicenseAgreement
        {
            get 
            {
                return ResourceManager.GetString("LicenseAgreement", resourceCulture);
            }
        }

		public static string LicenseIsExpired
        {
            get 
            {
                return ResourceManager.GetString("LicenseIsExpired", resourceCulture);
            }
        }

		public static string LicenseIsExpiredText
        {
            get 
            {
                return ResourceManager.GetString("LicenseIsExpiredText", resourceCulture);
            }
        }

		public static string Locked
        {
            get 
            {
                return ResourceManager.GetString("Locked", resourceCulture);
            }
        }

		public static string LockedAccountNameTitle
        {
            get 
            {
                return ResourceManager.GetString("LockedAccountNameTitle", resourceCulture);
            }
        }

		public static string MainWindowTitle
        {
            get 
            {
                return ResourceManager.GetString("MainWindowTitle", resourceCulture);
            }
        }

		public static string MissingUserName
        {
            get 
            {
                return ResourceManager.GetString("MissingUserName", resourceCulture);
            }
        }

		public static string EllavanAdBannerText
        {
            get 
            {
                return ResourceManager.GetString("EllavanAdBannerText", resourceCulture);
            }
        }

		public static string NewtrixTitleStatusBar
        {
            get 
            {
                return ResourceManager.GetString("NewtrixTitleStatusBar", resourceCulture);
            }
        }

		public static string NoButtonName
        {
            get 
            {
                return ResourceManager.GetString("NoButtonName", resourceCulture);
            }
        }

		public static string NoLockoutInfo
        {
            get 
            {
                return ResourceManager.GetString("NoLockoutInfo", resourceCulture);
            }
        }

		public static string NotificationText {
			get {
				return ResourceManager.GetString("NotificationText", resourceCulture);
			}
		}

		public static string OkButtonName
        {
            get 
            {
                return ResourceManager.GetString("OkButtonName", resourceCulture);
            }
        }

		public static string OnWorkstationTitle
        {
            get 
            {
                return ResourceManager.GetString("OnWorkstationTitle", resourceCulture);
            }
        }

		public static string OpenResultsButtonName
        {
            get 
            {
                return ResourceManager.GetString("OpenResultsButtonName", resourceCulture);
            }
        }

		public static string PasswordTitle
        {
            get 
            {
                return ResourceManager.GetString("PasswordTitle", resourceCulture);
            }
        }

		public static string PreparingToExamine
        {
            get 
            {
                return ResourceManager.GetString("PreparingToExamine", resourceCulture);
            }
        }

		public static string QuestionCloseRunningApp
        {
            get 
            {
                return ResourceManager.GetString("QuestionCloseRunningApp", resourceCulture);
            }
        }

		public static string ReadAgreement
        {
            get 
            {
                return ResourceManager.GetString("ReadAgreement", resourceCulture);
            }
        }

		public static string ResultTitleEnd
        {
            get 
            {
                return ResourceManager.GetString("ResultTitleEnd", resourceCulture);
            }
        }

		public static string ResultTitleMiddle
        {
            get 
            {
                return ResourceManager.GetString("ResultTitleMiddle", resourceCulture);
            }
        }

		public static string ResultTitleStart
        {
            get 
            {
                return ResourceManager.GetString("ResultTitleStart", resourceCulture);
            }
        }

		public static string RetryButtonName
        {
            get 
            {
                return ResourceManager.GetString("RetryButtonName", resourceCulture);
            }
        }

		public static string ServiceStarting
        {
            get 
            {
                return ResourceManager.GetString("ServiceStarting", resourceCulture);
            }
        }

		public static string Settings
        {
            get 
            {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }

		public static string SkipIPAddresses
        {
            get 
            {
                return ResourceManager.GetString("SkipIPAddresses", resourceCulture);
            }
        }

		public static string SpecifyExaminerCredentialsTitle
        {
            get 
            {
                return ResourceManager.GetString("SpecifyExaminerCredentialsTitle", resourceCulture);
            }
        }

		public static string StartOverButtonName
        {
            get 
            {
                return ResourceManager.GetString("StartOverButtonName", resourceCulture);
            }
        }

		public static string StopButtonName
        {
            get 
            {
                return ResourceManager.GetString("StopButtonName", resourceCulture);
            }
        }

		public static string SubTitleLicense
        {
            get 
            {
                return ResourceManager.GetString("SubTitleLicense", resourceCulture);
            }
        }

		public static string SubTitleTrial
        {
            get 
            {
                return ResourceManager.GetString("SubTitleTrial", resourceCulture);
            }
        }

		public static string TooLongName
        {
            get 
            {
                return ResourceManager.GetString("TooLongName", resourceCulture);
            }
        }

		public static string TrialVersionExpired
        {
            get 
            {
                return ResourceManager.GetString("TrialVersionExpired", resourceCulture);
            }
        }

		public static string UnableExamineUnresolvedIPs
        {
            get 
            {
                return ResourceManager.GetString("UnableExamineUnresolvedIPs", resourceCulture);
            }
        }

		public static string UnableExamineUnresolvedIPsToSave
        {
            get 
            {
                return ResourceManager.GetString("UnableExamineUnresolvedIPsToSave", resourceCulture);
            }
        }

		public static string UnhandledException
        {
            get 
            {
                return ResourceManager.GetString("UnhandledException", resourceCulture);
            }
        }

		public static string Unlocked
        {
            get 
            {
                return ResourceManager.GetString("Unlocked", resourceCulture);
            }
        }

		public static string UpdateLicense
        {
            get 
            {
                return ResourceManager.GetString("UpdateLicense", resourceCulture);
            }
        }

		public static string UpdateVersionNotification
        {
            get 
            {
                return ResourceManager.GetString("UpdateVersionNotification", resourceCulture);
            }
        }

		public static string UsageStatiscticsSettingsGroup
        {
            get 
            {
                return ResourceManager.GetString("UsageStatiscticsSettingsGroup", resourceCulture);
            }
        }

		public static string UsageStatisticsAgreement
        {
            get 
            {
                return ResourceManager.GetString("UsageStatisticsAgreement", resourceCulture);
            }
        }

		public static string UsageStatSettingsItem
        {
            get 
            {
                return ResourceManager.GetString("UsageStatSettingsItem", resourceCulture);
            }
        }

		public static string UserWatermarkText
        {
            get 
            {
                return ResourceManager.GetString("UserWatermarkText", resourceCulture);
            }
        }

		public static string YesButtonName
        {
            get 
            {
                return ResourceManager.GetString("YesButtonName", resourceCulture);
            }
        }
    }
}
