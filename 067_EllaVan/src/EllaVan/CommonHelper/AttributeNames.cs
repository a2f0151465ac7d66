namespace EllaVan.CommonHelper
{
    /// <summary>
    /// Names of configuration node attributes shared between programs.
    /// </summary>
    public static class AttributeNames
    {
        /// <summary>
        /// The time a watched program last signalled that it is alive.
        /// </summary>
        public const string LAST_ACTIVITY_TIME = "LAST_ACTIVITY_TIME";
    }
}
