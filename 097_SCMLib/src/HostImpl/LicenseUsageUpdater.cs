namespace SCMLib.HostImpl
{
    /// <summary>
    /// Remembers that the licence usage of the plans changed and is to be counted again.
    /// </summary>
    internal class LicenseUsageUpdater
    {
        private volatile bool updateRequired;

        public bool UpdateRequired
        {
            get { return updateRequired; }
        }

        public void MarkForUpdate()
        {
            updateRequired = true;
        }
    }
}
