/*
 * Describes one shim request: a data type, an MpId, an optional ItemId and a force flag, all fixed
 * at construction and serializable for remoting. DcsShimDataEqualityComparer treats two requests
 * as equal when all four values match, comparing the strings ordinally.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.DcsShim
{
    [Serializable]
    public class DcsShimData
    {
        private readonly DataType _dataType;
        private readonly string _mpId;
        private readonly string _itemId;
        private readonly bool _force;

        public DcsShimData(DataType dataType, string mpId, string itemId = null, bool force = false)
        {
            this._dataType = dataType;
            this._mpId = mpId;
            this._itemId = itemId;
            this._force = force;
        }

        public DataType DataType => this._dataType;

        public string MpId => this._mpId;

        public string ItemId => this._itemId;

        public bool Force => this._force;

        public override string ToString()
            => $"DataType: {DataType}, MpId: {MpId}, ItemId: {ItemId ?? Properties.Shared.AnyOne}, Force: {Force}";
    }

    class DcsShimDataEqualityComparer : IEqualityComparer<DcsShimData>
    {
        public bool Equals(DcsShimData x, DcsShimData y)
        {
            return x.DataType == y.DataType && x.Force == y.Force && StringComparer.Ordinal.Equals(x.MpId, y.MpId)
                && StringComparer.Ordinal.Equals(x.ItemId, y.ItemId);
        }

        public int GetHashCode(DcsShimData o)
        {
            // A null ItemId and an empty one hash alike but are unequal under Equals, which costs
            // only a collision. MpId must not be null here, because
            // StringComparer.Ordinal.GetHashCode throws on null.
            return (int)o.DataType ^ StringComparer.Ordinal.GetHashCode(o.MpId) ^
                   StringComparer.Ordinal.GetHashCode(o.ItemId ?? string.Empty) ^ (o.Force ? 1 : 0);
        }
    }
}
