using System;
using System.Diagnostics;

namespace Ellavan.Common.Logger.ObjectModel.HeaderFormatting
{
    /// <summary>
    /// The header line: the time, the process and the type of the messages that follow.
    /// </summary>
    public class DefaultHeaderMessageProvider
    {
        public virtual string GetHeader(string messageType)
        {
            return string.Format("===== {0:u} {1} [{2}] {3} =====", DateTime.Now,
                Process.GetCurrentProcess().ProcessName, Process.GetCurrentProcess().Id, messageType);
        }
    }
}
