namespace sessioninterfaces
{
    public enum LicenseType
    {
        /// <summary>
        /// The values are stored codes and are not in order, so never renumber them.
        /// </summary>
        OldGeneration = 99,
        UnLicensed = 0,
        Free = 1,
        Canceled = 100,
        Commercial = 2,
        Enterprise = 3
    }
}
