/*
 * Checks a path string for any of a fixed set of forbidden characters and, on a match, shows a
 * tooltip under the given control that lists those characters. The factory hands out one shared
 * checker, whose constructor builds both the regex character class and the message text once from
 * the same character array, so the test and the message list the same characters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Drawing;

namespace PrivaLio.PathValidator
{
    public sealed class PathValidatorFactory
    {       
        public static IPathChecker CreatePathChecker()
        {
            return DefaultPathChecker.GetInstance();
        }

        private sealed class DefaultPathChecker: IPathChecker
        {
            /// <summary>
            /// Created once when the class is first used; every CreatePathChecker call returns this
            /// same object and its tooltip.
            /// </summary>
            static readonly DefaultPathChecker instance = new DefaultPathChecker();
            char[] specialChars;
            ToolTip toolTip1 = new ToolTip();
            StringBuilder msgBuilder = new StringBuilder(LocalizedResources.ResourceText214() + Environment.NewLine);
            string specials = "[";

            private DefaultPathChecker()
            {
                specialChars = new char[]{'/', '*', ':', '\"', '<', '>', '|', '?'};
                foreach(char c in specialChars)
                {
                    specials = specials + c.ToString();
                }
                specials = specials + "]";
                PrepareMessage();
            }

            bool IPathChecker.CheckPath(Control ctrl, string path)
            {
                bool res = false;
                // Any single forbidden character anywhere in the path makes the check fail.
                if (Regex.Match(path, specials).Success)
                {
                    ShowMessage(ctrl);
                    res = false;
                }
                else
                {
                    res = true;
                }
                return res;
            }

            private void PrepareMessage()
            {
                foreach (char z in specialChars)
                {
                    msgBuilder.Append(z).Append("; ");
                }
                // Drops the trailing "; " after the last character, so the list reads "/; *; ...;
                // ?".
                msgBuilder.Remove(msgBuilder.Length - 2, 2);
            }

            private void ShowMessage(Control ctrl)
            {
                Size ctrlSize = ctrl.Size;
                // Places the tooltip 40% across the control and 3 pixels below its bottom edge,
                // visible for 5000 ms.
                int curX = ctrlSize.Width * 40 / 100;
                toolTip1
                    .Show(msgBuilder.ToString(), ctrl, curX, ctrlSize.Height + 3, 5000);
                toolTip1.ReshowDelay = 2000;
            }

            public static DefaultPathChecker GetInstance()
            {
                return instance;
            }
        }
    }
}
