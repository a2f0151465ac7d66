namespace SCMLib.ConfigurationManagement
{
    /// <summary>
    /// The account a managed object's data is collected with.
    /// </summary>
    public class AccountInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool DefaultAccount { get; set; }
    }
}
