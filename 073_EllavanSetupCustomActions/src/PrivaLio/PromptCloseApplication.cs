using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Ellavan.Common.PrivaLio
{
    /// <summary>
    /// Asks the user to close a running application before setup goes on.
    /// </summary>
    public class PromptCloseApplication : IDisposable
    {
        private readonly string productName;
        private readonly string processName;
        private readonly string displayName;
        private readonly Version version;
        private Process[] processes = new Process[0];

        public PromptCloseApplication(string productName, string processName, string displayName, Version version)
        {
            this.productName = productName;
            this.processName = processName;
            this.displayName = displayName;
            this.version = version;
        }

        /// <summary>
        /// True once no process of that name runs; while one does, the user is asked again
        /// (Retry) until it is closed, and Cancel gives false.
        /// </summary>
        public bool Prompt()
        {
            while (IsRunning())
            {
                string text = $"{displayName} is running. Please close it to continue installing {productName} {version}.";
                if (MessageBox.Show(text, productName, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) != DialogResult.Retry)
                    return false;
            }
            return true;
        }

        private bool IsRunning()
        {
            Dispose();
            processes = Process.GetProcessesByName(processName);
            return processes.Length > 0;
        }

        public void Dispose()
        {
            foreach (Process process in processes)
                process.Dispose();
            processes = new Process[0];
        }
    }
}
