using System;

namespace sessioninterfaces
{
    /// <summary>
    /// One stored report session; only Status and ProviderInnerObject can be set by callers.
    /// </summary>
    public interface IChangeReporterSession
    {
        string Name { get; }
        eSessionProvider Provider { get; }
        string Description { get; }
        SessionStatus Status { get; set; }
        string ErrorText { get; }
        string ManagedObjectType { get; }
        DateTime DateTimeGenerated { get; }
        ProviderParameterStyle ParameterStyle { get; }

        /// <summary>
        /// Opaque provider data that is passed unchanged to report runners as their object
        /// argument.
        /// </summary>
        object ProviderInnerObject { get; set; }
    }
}
