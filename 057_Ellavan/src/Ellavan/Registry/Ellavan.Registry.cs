namespace Ellavan.Registry
{
    /// <summary>
    /// Result of registry key open/create in FullKeyAccess mode
    /// </summary>
    public enum RegResult
    {
        /// <summary> Key was created</summary>
        CreatedNewKey = 1,

        /// <summary> Key was already existed and opened.</summary>
        OpenedExistingKey = 2,
    }
}
