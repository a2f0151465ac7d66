/*
 * Farm-level snapshot object keyed by Guid. It holds two guest-sharing flags and the farm account
 * as an AdUser. Accept hands the farm to the visitor, or returns default(TResult) when no visitor
 * is given.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    [DataContract]
    public class STFarm : SitObject<Guid>
    {
        [DataMember]
        public bool GuestSharingEnabled { get; set; }
        [DataMember]
        public bool GuestSharingUIEnabled { get; set; }
        [DataMember]
        public Principals.AdUser FarmAccount { get; set; }

        public override TResult Accept<TContext, TResult>(TContext context, ISitObjectVisitor<TContext, TResult> visitor)
        {
            return visitor == null ? default(TResult) : visitor.Visit(context, this);
        }

        public override Common.SharePointObjectType GetObjectType()
        {
            return Common.SharePointObjectType.Farm;
        }
    }
}
