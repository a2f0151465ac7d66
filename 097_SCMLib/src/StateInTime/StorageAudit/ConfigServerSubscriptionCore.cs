/*
 * Wraps a config-server subscription on one path and turns its change notifications into calls to
 * a subclass's OnTrigger, one call per accepted modification path. Subscribe creates the
 * subscription through the factory's manager, attaches the handler and then starts it. Each
 * incoming batch is filtered so that only node creations or attribute changes reach OnTrigger.
 * Unsubscribe, which Dispose also calls, detaches the handler and removes the subscription from
 * the manager, and does nothing if Subscribe never ran.
 */
namespace SCMLib.StateInTime.StorageAudit
{
    using Ellavan.AuditCore;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Благодаря этому классу удалось построить рабочий функционал Feature Shedule State-in-Time.
    /// Этот класс начинает свою работу (подписка на изменения) только после вызова Subscribe.
    /// </summary>
    internal abstract class ConfigServerSubscriptionCore : IDisposable
    {
        /// <summary>
        /// Фильтр подписки - значение задается извне
        /// </summary>
        private readonly string path;

        /// <summary>
        /// Интерфейс подписки. Создается при вызове Subscribe.
        /// </summary>
        private IConfigServerSubscription subscription;

        /// <summary>
        /// Called synchronously from the Triggered handler, once for each accepted modification,
        /// with that modification's path.
        /// </summary>
        protected abstract void OnTrigger(string path);

        protected ConfigServerSubscriptionCore(string path)
        {
            this.path = path;
        }

        public void Subscribe()
        {
            this.subscription = this.CreateSubscription(ConfigSubscriptionsMgrFactory.GetInstance(), null);
            // The handler is attached before Start, so the subscription is never running without a
            // handler.
            this.subscription.Triggered += this.OnTriggered;
            this.subscription.Start();
        }

        private void OnTriggered(IConfigServerSubscription sender, bool structNodeOnly, IEnumerable<ISubscribeModification> modificationSet)
        {
            ISubscribeModification expectedModification = null;
            try
            {
                foreach (var modification in modificationSet)
                {
                    expectedModification = modification;

                    // A rejected item is skipped on its own, and the rest of the batch is still
                    // handled.
                    if (!this.AllowToHandle(sender, structNodeOnly, expectedModification))
                    {
                        continue;
                    }

                    this.OnTrigger(expectedModification.Path);
                }
            }
            catch (Exception ex)
            {
                // An exception from enumerating the batch, the filter or OnTrigger ends the whole
                // batch here, and any later items in it are not handled. It is traced and not
                // rethrown, so it does not propagate to the event raiser.
                Trace.TraceError("[StateInTime] Can't find expected modification in modificationSet", ex);
            }
        }

        private bool AllowToHandle(IConfigServerSubscription sender, bool structNodeOnly, ISubscribeModification modification)
        {
            // When the notification is flagged structNodeOnly, every modification in the batch is
            // rejected, whatever its mask.
            if (structNodeOnly)
            {
                return false;
            }

            return this.AllowToHandle(modification);
        }

        private static bool IsMaskSet(Enum mask, Enum value)
        {
            // Both enums are converted to uint and ANDed, so the result is true when they share
            // any bit. For example, a mask holding the created flag plus other flags, tested
            // against the created flag, gives a nonzero result.
            return ((Convert.ToUInt32(mask) & Convert.ToUInt32(value)) != 0);
        }

        private bool AllowToHandle(ISubscribeModification modification)
        {
            // The subscription asks for enmcAllChanges, but only node creation and attribute
            // modification pass this filter. Every other kind of change is dropped here.
            return IsMaskSet(modification.ModifyMask, EnumNodeModifyContent.enmcNodeCreated)
                || IsMaskSet(modification.ModifyMask, EnumNodeModifyContent.enmcAttributesModified);
        }

        public void Unsubscribe()
        {
            if (this.subscription == null)
            {
                return;
            }

            var configSubscriptionsMgr = ConfigSubscriptionsMgrFactory.GetInstance();
            this.subscription.Triggered -= this.OnTriggered;
            configSubscriptionsMgr.RemoveSubscription(this.subscription);
        }

        private IConfigServerSubscription CreateSubscription(IConfigSubscriptionsMgr configSubscriptionsMgr, SubscriptionCallback_t subscribeCallback)
        {
            // The subscription is recursive over the stored path and asks for the modified data.
            // Subscribe passes a null callback, so notifications arrive only through the Triggered
            // event.
            return configSubscriptionsMgr.CreateSubscription(
                EnumSubscribeOptions.ecsoRecursiveAddRemove | EnumSubscribeOptions.ecsoSendModifiedData,
                EnumNodeModifyContent.enmcAllChanges,
                this.path,
                subscribeCallback);
        }

        public void Dispose()
        {
            this.Unsubscribe();
        }
    }
}
