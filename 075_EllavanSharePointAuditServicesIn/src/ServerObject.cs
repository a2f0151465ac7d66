/*
 * Base contract for server objects, with a required Guid Id and an optional display name.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class ServerObject
    {
        [DataMember(IsRequired=true)]
        public Guid Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }
    }
}
