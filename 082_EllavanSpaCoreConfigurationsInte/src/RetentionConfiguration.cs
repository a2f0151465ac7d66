/*
 * Holds retention settings as one SharePointEventRetention object, created either fresh or from
 * another configuration's object.
 */
namespace Ellavan.Spa.Core.Configurations.Interfaces
{
    using System;

    public class RetentionConfiguration
    {
        private readonly SharePointEventRetention sharePointEvent;

        public RetentionConfiguration() => sharePointEvent = new SharePointEventRetention();

        /// <summary>
        /// Rejects a null source, then builds a new SharePointEventRetention from the source's
        /// object, so the two configurations hold different instances.
        /// </summary>
        public RetentionConfiguration(RetentionConfiguration other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            sharePointEvent = new SharePointEventRetention(other.SharePointEvent);
        }

        /// <summary>
        /// Never null, since both constructors assign the readonly field.
        /// </summary>
        public SharePointEventRetention SharePointEvent
        {
            get
            {
                return sharePointEvent;
            }
        }
    }
}
