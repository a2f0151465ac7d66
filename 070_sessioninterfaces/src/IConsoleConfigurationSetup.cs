namespace sessioninterfaces
{
    /// <summary>
    /// Both account properties are write-only, so the credentials can be set but never read back.
    /// </summary>
    public interface IConsoleConfigurationSetup
    {
        #region Methods

        void ProcessStoringConfiguration();

        void Remove();

        #endregion Methods
        #region Properties
        string Account_Name { set; }
        string Account_Password { set; }
        #endregion Properties
    }
}
