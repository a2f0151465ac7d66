namespace sessioninterfaces
{
    public enum ProviderInitStatus
    {
        /// <summary>
        /// The result of initialising a provider, read through its Status property.
        /// </summary>
        psSuccess, psError, psWarning
    }
}
