/*
 * Serializable server description with an address and the service instances it hosts, keyed by the
 * Guid given to ObjectIdentifier, and Services is not left null by construction or
 * deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class ServerData : ObjectIdentifier
    {
        [DataMember(IsRequired=true)]
        public string Address { get; set; }

        [DataMember(IsRequired = true)]
        public ICollection<ServiceInstanceData> Services { get; private set; }

        /// <summary>
        /// The address is stored as given, null included, and Services starts as an empty list.
        /// </summary>
        public ServerData(Guid id, string address)
            : base(id)
        {
            ResetServices();
            Address = address;
        }

        # region ShouldSerialize...()

        public bool ShouldSerializeServices()
        {
            return Services.Count > 0;
        }

        # endregion ShouldSerialize...()

        /// <summary>
        /// This method is public and replaces the list with a new empty one, dropping any instances
        /// added before.
        /// </summary>
        public void ResetServices()
        {
            Services = new List<ServiceInstanceData>();
        }

        # region Evolution

        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (Services == null)
            {
                ResetServices();
            }
        }

        # endregion Evolution
    }
}
