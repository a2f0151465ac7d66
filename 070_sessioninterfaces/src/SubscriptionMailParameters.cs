namespace sessioninterfaces
{
    /// <summary>
    /// A mutable implementation; every field starts as null, or as undefined for Provider.
    /// </summary>
    public class SubscriptionMailParameters : ISubscriptionMailParameters
    {
        private string managedObjectName;
        private string subscriptionFilePath;
        private eSessionProvider provider;
        private string productName;
        private string sender;
        private string header;
        private string footer;


        /// <summary>
        /// None of the setters validate their input, so null and empty strings are kept as given.
        /// </summary>
        public string ManagedObjectName
        {
            get
            {
                return this.managedObjectName;
            }
            set
            {
                this.managedObjectName = value;
            }
        }

        public string SubscriptionFilePath
        {
            get
            {
                return this.subscriptionFilePath;
            }
            set
            {
                this.subscriptionFilePath = value;
            }
        }

        /// <summary>
        /// When this is not set it stays at eSessionProvider.undefined.
        /// </summary>
        public eSessionProvider Provider
        {
            get
            {
                return this.provider;
            }
            set
            {
                this.provider = value;
            }
        }

        public string ProductName
        {
            get
            {
                return this.productName;
            }
            set
            {
                this.productName = value;
            }
        }

        public string Sender
        {
            get
            {
                return this.sender;
            }
            set
            {
                this.sender = value;
            }
        }

        public string Header
        {
            get
            {
                return this.header;
            }
            set
            {
                this.header = value;
            }
        }

        /// <summary>
        /// Header and Footer are passed through exactly as they are set.
        /// </summary>
        public string Footer
        {
            get
            {
                return this.footer;
            }
            set
            {
                this.footer = value;
            }
        }
    }
}
