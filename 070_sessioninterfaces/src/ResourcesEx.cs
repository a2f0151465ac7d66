/*
 * Exposes captions, messages, status labels, status images and two setting names as static
 * properties for other code to read. Every getter forwards straight to a matching ImageResources
 * method on each access. Nothing is stored here, so each read gives whatever ImageResources
 * returns at that moment.
 */
using System;
using System.Drawing;

namespace sessioninterfaces {
	public class ResourcesEx {
		public static String MessageBoxCaption {
			get { return ImageResources.GetMessageBoxCaption(); }
		}
		public static String CannotOpenDialogMessage {
			get {
				return ImageResources.GetCannotOpenDialogMessage();
			}
		}
		public static String CannotRunCommandMessage {
			get {
				return ImageResources.GetCannotRunCommandMessage();
			}
		}

        public static string SessionLabel
        {
            get
            {
                return ImageResources.GetSessionLabel();
            }
        }

        public static string SuccessStatus
        {
            get
            {
                return ImageResources.GetSuccessStatus();
            }
        }

        public static string ErrorStatus
        {
            get
            {
                return ImageResources.GetErrorStatus();
            }
        }

        public static string WarningStatus
        {
            get
            {
                return ImageResources.GetWarningStatus();
            }
        }

        public static string DatesNotFall
        {
            get
            {
                return ImageResources.GetDatesNotFall();
            }
        }

        /// <summary>
        /// Success, Error and Warning return Bitmap objects from ImageResources; whether each call
        /// yields a new image or a shared one is decided there, not here.
        /// </summary>
        public static Bitmap Success
        {
            get
            {
                return ImageResources.GetSuccess();
            }
        }

        public static Bitmap Error
        {
            get
            {
                return ImageResources.GetError();
            }
        }

        public static Bitmap Warning
        {
            get
            {
                return ImageResources.GetWarning();
            }
        }

        /// <summary>
        /// The last two properties give plain strings that are not only display text; like the
        /// rest, they add no fallback here if ImageResources returns null.
        /// </summary>
        public static string SubscriptionFolderName {
            get
            {
                return ImageResources.GetSubscriptionFolderName();
            }
        }

        public static string EMCInstallationDateRegKey {
            get
            {
                return ImageResources.GetEMCInstallationDateRegKey();
            }
        }
    }
}
