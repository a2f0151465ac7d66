namespace Ellavan.Spa.Core.Logging
{
    /// <summary>
    /// Values 1 to 8 equal the CATEGORY_ constants in NativeConstants; keep them in step.
    /// </summary>
    public enum Category
    {
        None = 0,
        General = 1,
        Agent = 2,
        CollectData = 3,
        Database = 4,
		Membership = 5,
        Subscription = 6,
        Email = 7,
        Repository = 8,
        // The names the event builders use for the same categories.
        Service = General,
        Deployment = Agent,
        SiteCollection = CollectData,
        MembershipProvider = Membership
    }
}
