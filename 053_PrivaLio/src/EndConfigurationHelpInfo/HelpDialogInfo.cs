/*
 * Plain settings holder that describes a help dialog: whether it is modal, its type, title, icon
 * and resources. Each value is exposed through a get/set property with no validation or side
 * effects.
 */
using System.Drawing;

namespace PrivaLio.EndConfigurationHelpInfo
{
    public class HelpDialogInfo
    {
        private bool isModalDialogBox;
        private HelpDialogType dialogType;
        private string title;
        /// <summary>
        /// Created with each instance, so DialogResources is non-null unless a caller assigns null
        /// through the setter.
        /// </summary>
        private DialogResources dialogResources = new DialogResources();
        private Icon MainIconImage;

        public HelpDialogInfo() {}

        public bool IsModalDialogBox
        {
            get { return isModalDialogBox; }
            set { isModalDialogBox = value; }
        }

        public HelpDialogType DialogType
        {
            get { return dialogType; }
            set { dialogType = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public DialogResources DialogResources
        { 
            get { return dialogResources; }
            set { dialogResources = value; }
        }

        public Icon MainIcon
        {
            get { return MainIconImage; }
            set { MainIconImage = value; }
        }
    }
}
