using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Security;

namespace Ellavan.ALE.Examiners.Servicing
{
    /// <summary>
    /// Represents a Windows service.
    /// </summary>
    [RequiredImpersonation]
    [QueryItem]
    public struct Service
    {
        private string _displayName;
        private string _serviceName;
        private string _logOnUserName;
        private StartType _startType;
        private ServiceState _serviceState;

        /// <summary>
        /// Gets or sets friendly name.
        /// </summary>
        public string DisplayName { get => _displayName; set => _displayName = value; }

        /// <summary>
        /// Service`s name.
        /// </summary>
        public string ServiceName { get => _serviceName; set => _serviceName = value; }

        /// <summary>
        /// Gets or sets user-name.
        /// </summary>
        public string LogOnUserName { get => _logOnUserName; set => _logOnUserName = value; }

        /// <summary>
        /// Gets or sets start type.
        /// </summary>
        public StartType StartType { get => _startType; set => _startType = value; }

        /// <summary>
        /// Gets or sets service state.
        /// </summary>
        public ServiceState CurrentState { get => _serviceState; set => _serviceState = value; }
    }
}
