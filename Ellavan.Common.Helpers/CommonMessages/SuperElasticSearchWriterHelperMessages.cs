namespace Ellavan.Common.Helpers.CommonMessages
{
    /// <summary>
    /// Texts the activity record writers put in place of missing values.
    /// </summary>
    public static class SuperElasticSearchWriterHelperMessages
    {
        /// <summary>
        /// The "what" of a record whose object has no path.
        /// </summary>
        public const string NoObjectPath = "No object path";
    }
}
