using System;
using Ellavan.Spa.Common.Core.Properties;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// Represents startup parameters of SPA service.
    /// </summary>
    class StartupOptions
    {
        #region Constructors

        /// <summary>
        /// Creates instance of startup options.
        /// </summary>
        /// <param name="isConsole"><c>true</c> if start as console application; otherwise <c>false</c>.</param>
        /// <param name="instanceName">Name of instance.</param>
        private StartupOptions(bool isConsole, string instanceName)
        {
            this.SetIsConsole(isConsole);
            this.SetInstanceName(instanceName);
        }

        #endregion Constructors

        #region Properties

        public bool IsConsole { get { return this.isConsole; } }

        void SetIsConsole(bool isConsole)
        {
            this.isConsole = isConsole;
        }

        public string InstanceName { get { return this.instanceName; } }

        void SetInstanceName(string instanceName)
        {
            this.instanceName = instanceName;
        }

        #endregion Properties
        
        #region Public methods

        /// <summary>
        /// Parses startup parameters.
        /// </summary>
        /// <param name="args">Startup parameters.</param>
        public static StartupOptions Parse(string[] args)
        {
            // At least the instance name is required; with no arguments start-up fails.
            if (args.Length == 0)
            {
                throw new ArgumentException(Resources.InvalidStartupParameters, "args");
            }
            if (args.Length == 1)
            {
                // With only the instance name the service starts in non-console mode.
                return new StartupOptions(false, args[0]);
            }
            // The second argument must be "true" or "false" (case-insensitive); any other value
            // throws FormatException, and arguments beyond the second are ignored.
            return new StartupOptions(bool.Parse(args[1]), args[0]);
        }

        #endregion Public methods

        #region Fields
        
        bool isConsole;
		string instanceName;

        #endregion Fields
    }
}
