using System;
using DriverFilter.CommonTypes;

namespace DriverFilter
{
    /// <summary>
    /// Starts, reconfigures and stops the link to the filter driver for one product.
    /// </summary>
    internal static class DriverManager
    {
        /// <summary>
        /// The filter the volumes are attached to; its communication port carries the same name.
        /// </summary>
        internal static string PortNameString;

        /// <summary>
        /// Connects to the product's port, applies the configuration and listens until Stop.
        /// Returns null on success and an error text on failure.
        /// </summary>
        internal static string Start(ProductType productType, FilterConfiguration configuration)
        {
            PortNameString = productType.ToString();
            return DriverPort.StartListening(PortNameString, configuration);
        }

        internal static void UpdateConfiguration(FilterConfiguration configuration)
        {
            ConfigLoader.Set(configuration);
        }

        /// <summary>
        /// Wakes the listening thread, stops receiving and writes out the buffered audit records.
        /// </summary>
        internal static void Stop()
        {
            // Nothing listens when Start never reached the port.
            if (DriverPort.GetPort() == null)
                return;

            DriverPort.ResumeListener();
            Logger2.RotateLog();
        }
    }
}
