/*
 * Holds a user name and a password as mutable string properties, with no validation on either.
 */
namespace Ellavan.Spa.Core
{
    public class UserInfo
    {
        private string m_user;
        private string m_password;

        public string User
        {
            get { return m_user; }
            set { m_user = value; }
        }

        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }
    }
}
