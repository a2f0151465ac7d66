using System.Drawing;
using System.Resources;

namespace PrivaLio.WizardFramework
{
    /// <summary>
    /// Reads the texts of ButtonLabels.resx: the wizard's navigation buttons, and its default logo.
    /// </summary>
    internal static class ButtonLabels
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("PrivaLio.WizardFramework.ButtonLabels", typeof(ButtonLabels).Assembly);

        internal static string ud()
        {
            return resourceManager.GetString("ud");
        }

        internal static string ue()
        {
            return resourceManager.GetString("ue");
        }

        internal static string uf()
        {
            return resourceManager.GetString("uf");
        }

        internal static string ug()
        {
            return resourceManager.GetString("ug");
        }

        /// <summary>
        /// The logo image was not shipped, so ButtonLabels.resx holds none and this gives null.
        /// </summary>
        internal static Bitmap ui()
        {
            return (Bitmap)resourceManager.GetObject("ui");
        }
    }
}
