using System;
using System.Runtime.Serialization;

using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Common.Data
{
    /// <summary>
    /// Current change detail of a single-valued property: its old and new value in one ChangeItem.
    /// </summary>
    [DataContract]
    public class SingleChangeDetail : ChangeDetail
    {
        public SingleChangeDetail(string displayName, string name, ChangeItem<string> value)
            : base(displayName, name)
        {
            Value = value;
        }

        [DataMember]
        public ChangeItem<string> Value { get; set; }

        public override void Accept(IChangeDetailVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }
    }
}
