using System.Security;

namespace Ellavan.ALE.DomainModel.Security
{
    /// <summary>
    /// Учетные данные: пользователь и его пароль.
    /// </summary>
    public class Credentials
    {
        private readonly User _user;
        private readonly string _password;

        public Credentials(User user, string password)
        {
            _user = user;
            _password = password;
        }

        public User User => _user;

        public string Password => _password;

        /// <summary>
        /// A new read-only copy of the password on each call; the caller disposes it.
        /// </summary>
        public SecureString GetSecurePassword()
        {
            var securePassword = new SecureString();
            foreach (var c in _password ?? string.Empty)
            {
                securePassword.AppendChar(c);
            }

            securePassword.MakeReadOnly();
            return securePassword;
        }
    }
}
