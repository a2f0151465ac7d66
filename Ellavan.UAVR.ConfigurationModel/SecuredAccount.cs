using sessioninterfaces;

namespace Ellavan.UAVR.ConfigurationModel
{
    /// <summary>
    /// An account with its password kept in the suite's encoded form (EllaVanEncription), never
    /// as plain text; the same password always gives the same encoded text.
    /// </summary>
    public class SecuredAccount
    {
        public SecuredAccount(string accountName, string password)
        {
            AccountName = accountName;
            EncryptedPassword = EllaVanEncription.Encrypt(password);
        }

        public string AccountName { get; }

        public string EncryptedPassword { get; }

        public override string ToString()
        {
            return AccountName;
        }
    }
}
