using System.Security.Principal;

namespace Ellavan.ALE.DomainModel.Security
{
    /// <summary>
    /// Учетная запись пользователя домена.
    /// </summary>
    public class User
    {
        /// <summary>
        /// SID of the well-known Nobody account, for a user whose SID is not looked up.
        /// </summary>
        public static readonly SecurityIdentifier NobodySid = new SecurityIdentifier("S-1-0-0");

        private readonly string _domainName;
        private readonly string _name;
        private readonly string _userPrincipalName;
        private readonly SecurityIdentifier _sid;

        /// <summary>
        /// The account is named by translating the SID, which throws for a SID that maps to no
        /// account.
        /// </summary>
        public User(SecurityIdentifier sid)
        {
            var userName = UserName.Parse(sid.Translate(typeof(NTAccount)).Value);
            _domainName = userName.DomainName;
            _name = userName.AccountName.Substring(userName.DomainName.Length + 1);
            _userPrincipalName = string.Empty;
            _sid = sid;
        }

        public User(string domainName, string name, string userPrincipalName, SecurityIdentifier sid)
        {
            _domainName = domainName;
            _name = name;
            _userPrincipalName = userPrincipalName;
            _sid = sid;
        }

        /// <summary>
        /// Имя учетной записи (SAM) без домена.
        /// </summary>
        public string Name => _name;

        public string DomainName => _domainName;

        public string UserPrincipalName => _userPrincipalName;

        public SecurityIdentifier Sid => _sid;

        /// <summary>
        /// DOMAIN\name form of the account.
        /// </summary>
        public NTAccount NTAccount => new NTAccount(MakeNTName(DomainName, Name));

        public bool IsCurrent { get; set; }

        public bool IsLockedOut { get; set; }

        /// <summary>
        /// Null when the directory does not say.
        /// </summary>
        public bool? Enabled { get; set; }

        /// <summary>
        /// Builds DOMAIN\name: ("corp", "john") gives "corp\john".
        /// </summary>
        public static string MakeNTName(string domainName, string name)
        {
            return domainName + @"\" + name;
        }

        public override string ToString() => NTAccount.Value;
    }
}
