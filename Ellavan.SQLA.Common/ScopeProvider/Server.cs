using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Common.ScopeProvider
{
    /// <summary>
    /// A SQL Server instance and the databases found on it. Two servers are the same when their
    /// names (in any case) and groups match, so a scope provider keeps one entry per server.
    /// </summary>
    public class Server : IServer
    {
        private readonly List<string> _databases = new List<string>();

        public Server(string name)
        {
            Name = name;
        }

        /// <summary>
        /// A replica of an availability group.
        /// </summary>
        public Server(string name, string groupId)
            : this(name)
        {
            GroupId = groupId;
        }

        /// <summary>
        /// An availability group's endpoint (the listener) when isAgEndPoint is set.
        /// </summary>
        public Server(string name, string groupId, bool isAgEndPoint)
            : this(name, groupId)
        {
            IsAgEndPoint = isAgEndPoint;
        }

        public string Name { get; }

        public string GroupId { get; }

        public bool IsAgEndPoint { get; }

        /// <summary>
        /// The server is known by its name; a member of a group is the same server.
        /// </summary>
        public string Id => Name;

        public bool IsAgMember => !string.IsNullOrEmpty(GroupId);

        public IEnumerable<string> Databases => _databases;

        public void AddDatabases(IEnumerable<string> dbNames)
        {
            if (dbNames != null)
                _databases.AddRange(dbNames);
        }

        public override bool Equals(object obj)
        {
            return obj is Server other
                && StringComparer.OrdinalIgnoreCase.Equals(Name, other.Name)
                && StringComparer.OrdinalIgnoreCase.Equals(GroupId ?? string.Empty, other.GroupId ?? string.Empty);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
