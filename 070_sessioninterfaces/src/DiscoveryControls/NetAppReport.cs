/*
 * Keeps a list of report entries, each pairing a message text with a MessageBox icon. AddItem
 * appends to the same list that ProblemList exposes, and because ProblemList has a setter, a
 * caller can replace that list entirely.
 */
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;

using sessioninterfaces.ComputerCollectionTypes;
using sessioninterfaces.Properties;

namespace sessioninterfaces.DiscoveryControls
{
    public class NetAppReportItem
    {
        private string text;
        private MessageBoxIcon icon;

        public NetAppReportItem(string text, MessageBoxIcon icon)
        {
            Text = text;
            Icon = icon;
        }

        public string Text { get => this.text; set => this.text = value; }
        public MessageBoxIcon Icon { get => this.icon; set => this.icon = value; }
    }

    public class NetAppReport
    {
        /// <summary>
        /// Starts empty, so AddItem works without any setup. If ProblemList is set to null, the
        /// next AddItem throws.
        /// </summary>
        private List<NetAppReportItem> problemList = new List<NetAppReportItem>();

        public List<NetAppReportItem> ProblemList { get => this.problemList; set => this.problemList = value; }

        public void AddItem(NetAppReportItem item)
        {
            this.problemList.Add(item);
        }
    }
}
