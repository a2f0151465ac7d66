/*
 * Combines an AuditItemState with the AuditConfigurationItemUpdateResult of the last update; a new
 * instance starts as NotUsed with an empty result. LastUpdateResult is never null, because its
 * setter, the reset method and the deserialization hook all fall back to a new empty result.
 * Cloning copies the state and deep-copies the result.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [Serializable]
    [DataContract]
    public sealed class AuditItemStatus : Common.ICloneable<AuditItemStatus>
    {
        public AuditItemStatus()
        {
            this.State = AuditItemState.NotUsed;
            ResetLastUpdateResult();
        }

        public AuditItemStatus(AuditItemStatus source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            this.State = source.State;
            // Reads source.LastUpdateResult without a null check, relying on that non-null rule,
            // and clones it so the two statuses do not share one result.
            this.lastUpdateResult = source.LastUpdateResult.Clone();
        }

        [XmlAttribute]
        [DataMember]
        public AuditItemState State { get; set; }

        [DataMember]
        public AuditConfigurationItemUpdateResult LastUpdateResult
        {
            get
            {
                return this.lastUpdateResult;
            }
            set
            {
                this.lastUpdateResult = value ?? new AuditConfigurationItemUpdateResult();
            }
        }

        public AuditItemStatus Clone()
        {
            return new AuditItemStatus(this);
        }

        /// <summary>
        /// False when neither removed nor added configuration has content, so the element can be
        /// omitted.
        /// </summary>
        public bool ShouldSerializeLastUpdateResult()
        {
            return LastUpdateResult.ShouldSerialize();
        }

        public void ResetLastUpdateResult()
        {
            this.lastUpdateResult = new AuditConfigurationItemUpdateResult();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (this.lastUpdateResult == null)
            {
                ResetLastUpdateResult();
            }
        }

        private AuditConfigurationItemUpdateResult lastUpdateResult;
    }
}
