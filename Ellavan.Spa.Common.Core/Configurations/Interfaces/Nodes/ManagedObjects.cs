namespace Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes
{
    /// <summary>
    /// Names of the managed objects' nodes and attributes in the configuration store
    /// (/_CONFIGURATION/ManagedObjects/&lt;object&gt;, as the other collectors name them).
    /// </summary>
    public static class ManagedObjects
    {
        public static readonly string Root = "/_CONFIGURATION";
        public static readonly string Name = "ManagedObjects";

        public static class Item
        {
            /// <summary>
            /// The name shown to the user; the node's own name identifies the object.
            /// </summary>
            public static readonly string DisplayName = "Name";
            public static readonly string Enabled = "Enabled";

            public static class Emails
            {
                public static readonly string Name = "Emails";

                public static class Item
                {
                    public static readonly string Email = "email";
                    public static readonly string Enabled = "Enabled";
                }
            }

            public static class AuditedSystems
            {
                public static readonly string Name = "AuditedSystems";

                public static class Item
                {
                    public static class ScopeItems
                    {
                        public static readonly string Name = "ScopeItems";

                        public static class Item
                        {
                            /// <summary>
                            /// The audited item, e.g. a Central Administration URL.
                            /// </summary>
                            public static readonly string Value = "Name";

                            public static class Account
                            {
                                public static readonly string Name = "RequestorSettings";
                                public static readonly string UserName = "Username";
                                public static readonly string Password = "Password";
                            }
                        }
                    }
                }
            }
        }
    }
}
