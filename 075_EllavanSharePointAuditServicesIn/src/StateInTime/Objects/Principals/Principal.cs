/*
 * Base contract for security principals in a snapshot: a required Id, name and source site key,
 * plus an optional SID. The KnownType list lets the serializer read any of the five subtypes
 * wherever a member is typed as Principal.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals
{
    [KnownType(typeof(AdGroup))]
    [KnownType(typeof(SharePointGroup))]
    [KnownType(typeof(AdUser))]
    [KnownType(typeof(ExternalPrincipal))]
    [KnownType(typeof(SharePointUser))]
    [DataContract]
    public class Principal
    {
        [DataMember(IsRequired = true)]
        public int Id { get; set; }

        [DataMember(IsRequired = true)]
        public String Name { get; set; }

        [DataMember(IsRequired = true)]
        public SiteKey SourceId { get; set; }

        [DataMember]
        public Byte[] Sid { get; set; }

        /// <summary>
        /// A plain Principal instance reports Unknown.
        /// </summary>
        public virtual PrincipalType GetPrincipalType()
        {
            return PrincipalType.Unknown;
        }
    }
}
