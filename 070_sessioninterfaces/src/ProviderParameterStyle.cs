namespace sessioninterfaces
{
    /// <summary>
    /// The values are not contiguous, with 5 and 6 unused, so always compare by name.
    /// </summary>
    public enum ProviderParameterStyle : int
    {
        ppsDefault = 0,

        ppsCompCollection = 1,

        ppsCompCollectionLog = 2,

        ppsDefaultHide = 3,

        ppsCompCollectionSQL = 4,

        ppsCompCollectionELM = 7
    }
}
