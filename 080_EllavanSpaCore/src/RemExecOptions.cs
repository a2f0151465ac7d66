/*
 * Settings shared by install and start options, which RemExec reads to build the command-line
 * options and to pick the cancellation handle it waits on.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Collections;
using System.Runtime.Serialization.Json;
using Common.Logging;
using Ellavan.Spa.Core.Properties;
using System.Threading;

namespace Ellavan.Spa.Core
{
    public abstract class RemExecOptions
    {
        string targetComputer;
        WaitHandle cancellationHandle;
        ICollection<string> arguments;
        UserInfo user;
        bool impersonate;
        bool impersonateNetOnly;
        string logDirectory;
        bool startInProgramDir;
        string copyFilesWildcards;
        bool encryptParameters;
        /// <summary>
        /// Rounded to an unsigned integer and passed on the command line; null omits the option,
        /// and it is separate from the waitTimeout parameter RemExec waits with.
        /// </summary>
        double? waitTimeout;
        /// <summary>
        /// When set, string values are Base64-encoded as UTF-16 and the PowerShell flag is added,
        /// but the password and boolean flags are left unencoded.
        /// </summary>
        bool b64StringFormat;

        protected RemExecOptions()
        {
            // Arguments is get-only, so this list is never replaced: callers add to it, and
            // RemExec joins it with spaces without a null check.
            this.arguments = new List<string>();
        }

        public string TargetComputer
        {
            get { return targetComputer; }
            set { targetComputer = value; }
        }

        public WaitHandle CancellationHandle
        {
            get { return cancellationHandle; }
            set { cancellationHandle = value; }
        }

        public ICollection<string> Arguments
        {
            get { return arguments; }
        }

        public UserInfo User
        {
            get { return user; }
            set { user = value; }
        }

        public bool Impersonate
        {
            get { return impersonate; }
            set { impersonate = value; }
        }

        public bool ImpersonateNetOnly
        {
            get { return impersonateNetOnly; }
            set { impersonateNetOnly = value; }
        }

        public string LogDirectory
        {
            get { return logDirectory; }
            set { logDirectory = value; }
        }

        public bool StartInProgramDir
        {
            get { return startInProgramDir; }
            set { startInProgramDir = value; }
        }

        public string CopyFilesWildcards
        {
            get { return copyFilesWildcards; }
            set { copyFilesWildcards = value; }
        }

        public bool EncryptParameters
        {
            get { return encryptParameters; }
            set { encryptParameters = value; }
        }

        public double? WaitTimeout
        {
            get { return waitTimeout; }
            set { waitTimeout = value; }
        }

        public bool B64StringFormat
        {
            get { return b64StringFormat; }
            set { b64StringFormat = value; }
        }
    }

}
