namespace Ellavan.Spa.Services.SpaServiceHost
{
    using System;

    /// <summary>
    /// Represents startup options for the service.
    /// </summary>
    internal class StartupOptions
    {
        /// <summary>
        /// Indicates whether to start service as console or default server.
        /// </summary>
        private bool m_IsConsole;

        /// <summary>
        /// Creates new instance of <c>StartupOptions</c> class.
        /// </summary>
        private StartupOptions(bool isConsole)
        {
            // True selects console mode; false selects running as a normal service.
            m_IsConsole = isConsole;
        }

        /// <summary>
        /// Gets a value indicates whether to start service as console or default server.
        /// </summary>
        public bool IsConsole
        {
            get
            {
                return m_IsConsole;
            }
        }

        /// <summary>
        /// Parses startup options string array and returns corresponding 
        /// <c>StartupOptions</c> object.
        /// </summary>
        /// <returns>Returns default <c>StartupOptions</c> when no arguments are given.</returns>
        public static StartupOptions Parse(string[] args)
        {
            // Only the first argument is read and the rest are ignored. It must parse as "true" or
            // "false" in any letter case, or Boolean.Parse throws.
            if (args.Length > 0)
            {
                return new StartupOptions(Boolean.Parse(args[0]));
            }
            else
            {
                // With no arguments, the service runs in its default, non-console mode.
                return new StartupOptions(false);
            }
        }
    }
}
