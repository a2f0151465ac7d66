namespace sessioninterfaces
{
    /// <summary>
    /// Same as IConsoleConfigurationSetup, but storing takes the long task name as a parameter.
    /// </summary>
    public interface IConsoleConfigurationSetup2
    {
        #region Methods

        void ProcessStoringConfiguration2(string LongTaskName);

        void Remove();

        #endregion Methods
        #region Properties
        string Account_Name { set; }
        string Account_Password { set; }
        #endregion Properties
    }
}
