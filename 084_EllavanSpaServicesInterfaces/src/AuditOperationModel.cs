/*
 * A value that pairs an audit operation with a filter value and compares them member by member, so
 * hash sets can hold these pairs without duplicates. Both members are written as XML attributes,
 * the filter under the name Filter.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.Interfaces
{
	[Serializable]
	[DataContract]
	public struct AuditOperationModel<TAuditOperation, TOperationFilter> : IEquatable<AuditOperationModel<TAuditOperation, TOperationFilter>>
		where TAuditOperation : struct, IComparable
		where TOperationFilter : IConvertible
	{
		[XmlAttribute("Filter")]
		[DataMember]
		public TOperationFilter OperationFilter { get; set; }

		[XmlAttribute]
		[DataMember]
		public TAuditOperation Operation { get; set; }

		public override int GetHashCode()
		{
			// XOR of both member hashes, so values that are equal by Equals hash the same, as hash
			// sets require.
			return Operation.GetHashCode() ^ OperationFilter.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// A boxed model of another generic instantiation, or any other type, gives false
			// instead of failing on the cast.
			return obj is AuditOperationModel<TAuditOperation, TOperationFilter> && Equals((AuditOperationModel<TAuditOperation, TOperationFilter>)obj);
		}

		public bool Equals(AuditOperationModel<TAuditOperation, TOperationFilter> other)
		{
			return Operation.Equals(other.Operation) && OperationFilter.Equals(other.OperationFilter);
		}

		public static bool operator ==(AuditOperationModel<TAuditOperation, TOperationFilter> lhs, AuditOperationModel<TAuditOperation, TOperationFilter> rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(AuditOperationModel<TAuditOperation, TOperationFilter> lhs, AuditOperationModel<TAuditOperation, TOperationFilter> rhs)
		{
			return !(lhs == rhs);
		}
	}
}
