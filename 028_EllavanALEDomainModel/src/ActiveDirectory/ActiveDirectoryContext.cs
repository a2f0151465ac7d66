using Ellavan.ALE.DomainModel.Security;

namespace Ellavan.ALE.DomainModel.ActiveDirectory
{
    /// <summary>
    /// Контекст Active Directory домена.
    /// </summary>
    public class ActiveDirectoryContext
    {
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public ActiveDirectoryContext(string domainName, string netbiosName, Credentials adminCredentials)
        {
            // The values are stored exactly as given, with no checks for null or empty names or
            // credentials.
            DomainName = domainName;
            NetbiosDomainName = netbiosName;
            AdminCredentials = adminCredentials;
        }

        /// <summary>
        /// Имя домена.
        /// </summary>
        public string DomainName { get; }

        /// <summary>
        /// NetBIOS имя домена.
        /// </summary>
        public string NetbiosDomainName { get; }

        /// <summary>
        /// Учетные данные администратора этого домена из профиля ALE.
        /// </summary>
        public Credentials AdminCredentials { get; }
    }
}
