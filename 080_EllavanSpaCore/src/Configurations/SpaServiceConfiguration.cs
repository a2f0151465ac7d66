using System;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Core.Configurations
{
    /// <summary>
    /// Marked serializable, so renaming or retyping the fields below can break stored or
    /// transferred instances.
    /// </summary>
    [Serializable]
    public class
        SpaServiceConfiguration : HostItemConfiguration<HostItemKey>
    {
        #region Properties

        public string ServiceName
        {
            get { return _serviceName; }
            set { _serviceName = value; }
        }

        /// <summary>
        /// An empty Guid is the default until a farm identifier is assigned.
        /// </summary>
        public Guid FarmId
        {
            get { return _farmId; }
            set { _farmId = value; }
        }

        #endregion

        #region Fields

        private string _serviceName;
        private Guid _farmId;

        #endregion
    }
}
