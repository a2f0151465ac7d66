using System;
using Ellavan.ALE.Infrastructure.API.Services;

namespace Ellavan.ALE.DomainModel.Security
{
    /// <summary>
    /// A user name as typed: DOMAIN\name or name@domain.
    /// </summary>
    public sealed class UserName
    {
        public enum NameType
        {
            /// <summary>
            /// DOMAIN\name.
            /// </summary>
            DomainNameType,

            /// <summary>
            /// name@domain (user principal name).
            /// </summary>
            LogonNameType
        }

        private UserName(string accountName, string domainName, NameType type)
        {
            AccountName = accountName;
            DomainName = domainName;
            Type = type;
        }

        /// <summary>
        /// The whole name as given, the form the directory is searched by.
        /// </summary>
        public string AccountName { get; }

        public string DomainName { get; }

        public NameType Type { get; }

        /// <summary>
        /// A missing name throws ArgumentException; a name in neither form, or with an empty part,
        /// throws ServiceException.
        /// </summary>
        public static UserName Parse(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("User name is missing.", nameof(name));
            }

            name = name.Trim();
            var parts = name.Split('\\');
            if (parts.Length == 2 && parts[0].Length > 0 && parts[1].Length > 0)
            {
                return new UserName(name, parts[0], NameType.DomainNameType);
            }

            parts = name.Split('@');
            if (parts.Length == 2 && parts[0].Length > 0 && parts[1].Length > 0 && name.IndexOf('\\') < 0)
            {
                return new UserName(name, parts[1], NameType.LogonNameType);
            }

            throw new ServiceException("User name '" + name + @"' is not in the form DOMAIN\name or name@domain.");
        }
    }
}
