/*
 * Contract that reads every subscription, or one by id, beneath the given root nodes. It also
 * saves a single subscription model.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    public interface ISubscriptionsCsStoreService
    {
        /// <summary>
        /// Errors tied to individual subscriptions go into the caller's list, which must accept
        /// additions.
        /// </summary>
        SubscriptionsRoot ReadSubscriptions(IACNode subscriptionRootNode, IACNode managedObjectsRoot,
            IList<SubscriptionErrorException> subscriptionErrors);

        SubscriptionsRoot ReadSubscription(Guid subscriptionId, IACNode subscriptionRootNode, IACNode managedObjectsRoot,
            IList<SubscriptionErrorException> subscriptionErrors);

        void Save(SubscriptionModel subscription);
    }
}
