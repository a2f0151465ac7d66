/*
 * Generic base for snapshot objects. It gives each one a required key, name and URL, and equality
 * depends on the key alone. Subclasses supply Accept for visitor dispatch and GetObjectType for
 * their kind.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    [DataContract]
    public abstract class SitObject<Tkey> : IEquatable<SitObject<Tkey>>, IEquatable<Tkey>
        where Tkey :  IEquatable<Tkey>
    {
        [DataMember(IsRequired = true)]
        public Tkey Id { get; set; }

        [DataMember(IsRequired = true)]
        public String Name { get; set; }

        [DataMember(IsRequired = true)]
        public String Url { get; set; }

        /// <summary>
        /// With a reference-type key, two nulls are equal and one null against a value is not. A
        /// value-type key such as Guid never takes this branch.
        /// </summary>
        public bool Equals(Tkey other)
        {
            if (Id == null || other == null)
            {
                return (object)Id == (object)other;
            }
            return this.Id.Equals(other);
        }

        /// <summary>
        /// Only the keys are compared, so objects of different subclasses with the same key type
        /// and value count as equal.
        /// </summary>
        public bool Equals(SitObject<Tkey> other)
        {
            if (other == null)
            {
                return false;
            }
            return Equals(other.Id);
        }

        /// <summary>
        /// Takes either another object or a bare key, so an object equals its own Id. Anything else
        /// falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SitObject<Tkey> ? Equals((SitObject<Tkey>)obj) :
                    obj is Tkey ? Equals((Tkey)obj) : base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }
        public abstract TResult Accept<TContext, TResult>(TContext context, ISitObjectVisitor<TContext, TResult> visitor);

        public abstract SharePointObjectType GetObjectType();
    }
}
