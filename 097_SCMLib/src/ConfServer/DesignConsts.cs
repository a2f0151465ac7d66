namespace SCMLib.ConfServer
{
    /// <summary>
    /// Fixed node paths of the product in the configuration server.
    /// </summary>
    internal static class DesignConsts
    {
        /// <summary>The product's root node.</summary>
        internal const string EllavanAuditorRoot = @"\EllavanAuditor";
    }
}
