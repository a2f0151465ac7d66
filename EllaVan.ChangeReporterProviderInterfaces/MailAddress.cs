namespace EllaVan.ChangeReporterProviderInterfaces
{
    /// <summary>
    /// A notification address and whether it is chosen; its text is the address.
    /// </summary>
    public class MailAddress
    {
        public string Address;
        public bool Checked;

        public override string ToString()
        {
            return Address;
        }
    }
}
