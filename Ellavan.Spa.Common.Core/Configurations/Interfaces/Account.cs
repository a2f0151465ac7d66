using System;

namespace Ellavan.Spa.Common.Core.Configurations.Interfaces
{
    /// <summary>
    /// The account a collector item runs under; the copy constructor takes both values.
    /// </summary>
    public class Account
    {
        public Account()
        {
        }

        public Account(Account other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            UserName = other.UserName;
            Password = other.Password;
        }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
