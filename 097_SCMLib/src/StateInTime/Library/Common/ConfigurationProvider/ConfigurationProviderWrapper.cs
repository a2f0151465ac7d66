/*
 * Base for decorators around another IConfigurationProvider. Subclasses supply the two getters,
 * usually by calling the wrapped target. The base re-raises the target's change event as its own
 * and releases the target on disposal. The subscription is made in the constructor and removed in
 * Dispose(true), so a wrapper owns its target.
 */
using SCMLib.StateInTime.Library.Common.Configuration;
using System;

namespace SCMLib.StateInTime.Library.Common.ConfigurationProvider
{
    public abstract class ConfigurationProviderWrapper : IConfigurationProvider
    {
        public abstract IAuditArchiveSettings GetAuditArchiveSettings();
        public abstract System.Collections.Generic.IEnumerable<IContainerConfiguration> GetConfiguration();

        public event System.EventHandler ConfigurationHasBeenChanged;

        /// <summary>
        /// Wrapped provider, never null. Subclasses read from it, and Dispose(true) disposes it.
        /// </summary>
        protected readonly IConfigurationProvider target;
        
        protected ConfigurationProviderWrapper(IConfigurationProvider target)
        {
            this.target = target ?? throw new ArgumentNullException("target");

            HandleEventForwarding();
        }

        protected virtual void OnTargetConfigurationHasBeenChanged(object sender, EventArgs args)
        {
            // The delegate is copied to a local before the null check so the invoke uses one
            // consistent snapshot. The sender passed on is the target's sender, not this wrapper.
            System.EventHandler ev = ConfigurationHasBeenChanged;
            ev?.Invoke(sender, args);
        }

        void HandleEventForwarding()
        {
            target.ConfigurationHasBeenChanged += this.OnTargetConfigurationHasBeenChanged;
        }

        void UnhandleEventForwarding()
        {
            target.ConfigurationHasBeenChanged -= this.OnTargetConfigurationHasBeenChanged;
        }

        #region IDisposable Support
        private bool isDisposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                UnhandleEventForwarding();
                target.Dispose();
            }

            isDisposed = true;
        }
        #endregion
    }
}
