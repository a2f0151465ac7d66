namespace EllaVan.CommonHelper.Tracing
{
    using System;

    /// <summary>
    /// Provides methods to initialize scope specific trace files.
    /// </summary>
    public class TraceInitializationHelper
    {
        /// <summary>
        /// Initialize tracing for container.
        /// </summary>
        /// <param name="container">Container guid</param>
        /// <param name="containerName">Container name</param>
        /// <param name="staPath">STA path</param>
        /// <param name="tracePath">Trace path</param>
        /// <param name="tracingSettingsLoader">Tracing settings loader</param>
        /// <param name="suffix">Optional suffix.</param>
        public static void InitContainerTracing(
            Guid container,
            string containerName,
            string staPath,
            string tracePath,
            Func<TracingSettings> tracingSettingsLoader,
            string suffix = null)
        {
            // The container form passes an empty item guid and a null item name, so path and
            // suffix are built from the container alone.
            Init(container, containerName, Guid.Empty, null, tracingSettingsLoader, staPath, tracePath, suffix);
        }

        /// <summary>
        /// Initialize tracing for item like recipe\inventory item.
        /// </summary>
        /// <param name="container">Container guid</param>
        /// <param name="containerName">Container name</param>
        /// <param name="item">Item guid</param>
        /// <param name="itemName">Item name</param>
        /// <param name="staPath">STA path</param>
        /// <param name="tracePath">Trace path</param>
        /// <param name="tracingSettingsLoader">Tracing settings loader</param>
        /// <param name="suffix">Optional suffix.</param>
        public static void InitScopeItemTracing(
            Guid container,
            string containerName,
            Guid item,
            string itemName,
            string staPath,
            string tracePath,
            Func<TracingSettings> tracingSettingsLoader,
            string suffix = null)
        {
            // Shares the same initialization as the container form, only with the item guid and
            // name filled in.
            Init(container, containerName, item, itemName, tracingSettingsLoader, staPath, tracePath, suffix);
        }

        /// <summary>
        /// Order matters: the trace file is opened before the settings loader runs, so anything the
        /// loader traces goes into the new scope file.
        /// </summary>
        private static void Init(
            Guid container,
            string containerName,
            Guid item,
            string itemName,
            Func<TracingSettings> tracingSettingsLoader,
            string staPath,
            string tracePath,
            string suffix)
        {
            // This starting value is always overwritten by the suffix helper below.
            string traceFileSuffix = suffix;

            tracePath = TraceFilePropertiesHelper.GetTracePath(tracePath, container, containerName, item, itemName);
            traceFileSuffix = TraceFilePropertiesHelper.GetTraceFileSuffix(suffix, container, item);

            // The trace file is opened with the built-in parameters first and only then adjusted
            // with the loaded settings.
            ReopenableTraceManager.InitTracing(tracePath, traceFileSuffix);

            // The loader is called once for each initialization, so it should return defaults
            // rather than throw when no settings file exists.
            TracingSettings settings = tracingSettingsLoader();
            ReopenableTraceManager.UpdateTraceParams(settings);
        }
    }
}
