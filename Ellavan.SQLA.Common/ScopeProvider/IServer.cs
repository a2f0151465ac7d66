using System.Collections.Generic;

namespace Ellavan.SQLA.Common.ScopeProvider
{
    /// <summary>
    /// A SQL Server instance found for a scope item; GroupId names its availability group.
    /// </summary>
    public interface IServer
    {
        string Name { get; }
        string GroupId { get; }
        bool IsAgEndPoint { get; }
        string Id { get; }
        bool IsAgMember { get; }
        IEnumerable<string> Databases { get; }
    }
}
