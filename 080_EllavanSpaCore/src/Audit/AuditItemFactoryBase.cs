/*
 * Holds the defaults that derived factories apply to new audit items. These are one operations
 * model per level (site, web, list and list item), a security value for central administration
 * sites, an optional default state, a retention value and a clock. The constructor creates fresh
 * operations models, which are exposed through public getters but cannot be replaced because their
 * setters are private. Derived classes read the state, retention and clock through protected
 * properties.
 */
using Ellavan.Spa.Common;
using System;

namespace Ellavan.Spa.Core.Audit
{
    public abstract class AuditItemFactoryBase
    {
        #region Private members

        private Configurations.SiteOperationsModel siteOperationsModel;
        private Configurations.WebOperationsModel webOperationsModel;
        private Configurations.ListOperationsModel listOperationsModel;
        private Configurations.ListItemOperationsModel listItemOperationsModel;
        private Ellavan.Spa.Services.Interfaces.SecurityOperations centralAdministrationSecurity;
        private readonly Ellavan.Spa.Services.Interfaces.AuditItemState? defaultItemState;
        private readonly int siteCollectionLogRetention;
        private readonly IDateTimeProvider timeProvider;

        #endregion Private members

        protected AuditItemFactoryBase(Ellavan.Spa.Services.Interfaces.AuditItemState? defaultItemState, int siteCollectionLogRetention, IDateTimeProvider timeProvider)
        {
            this.defaultItemState = defaultItemState;

            this.SiteDefaultOperations = new Configurations.SiteOperationsModel();
            this.WebDefaultOperations = new Configurations.WebOperationsModel();
            this.ListDefaultOperations = new Configurations.ListOperationsModel();
            this.ListItemDefaultOperations = new Configurations.ListItemOperationsModel();
            // Starts at the zero value of SecurityOperations and can be changed through the public
            // setter; the site overload of Create reads it at call time, so a change affects only
            // items created afterwards.
            this.SiteCentralAdministrationSecurity = 0;
            this.timeProvider = timeProvider;
            this.siteCollectionLogRetention = siteCollectionLogRetention;
        }

        /// <summary>
        /// The getter returns the same instance each time, so edits made through it change the
        /// model that CopyOperations later copies onto each new site item.
        /// </summary>
        public Configurations.SiteOperationsModel SiteDefaultOperations
        {
            get => this.siteOperationsModel;
            private set => this.siteOperationsModel = value;
        }

        public Configurations.WebOperationsModel WebDefaultOperations
        {
            get => this.webOperationsModel;
            private set => this.webOperationsModel = value;
        }

        public Configurations.ListOperationsModel ListDefaultOperations
        {
            get => this.listOperationsModel;
            private set => this.listOperationsModel = value;
        }

        public Configurations.ListItemOperationsModel ListItemDefaultOperations
        {
            get => this.listItemOperationsModel;
            private set => this.listItemOperationsModel = value;
        }

        public Ellavan.Spa.Services.Interfaces.SecurityOperations SiteCentralAdministrationSecurity
        {
            get => this.centralAdministrationSecurity;
            set => this.centralAdministrationSecurity = value;
        }

        /// <summary>
        /// Null means Init in the derived factory leaves an item's state unchanged.
        /// </summary>
        protected Ellavan.Spa.Services.Interfaces.AuditItemState? DefaultItemState => this.defaultItemState;
        protected int SiteCollectionLogRetention => this.siteCollectionLogRetention;
        protected IDateTimeProvider TimeProvider => this.timeProvider;
    }
}
