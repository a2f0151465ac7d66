using Ellavan.ALE.DomainModel.Network.Configurations;

namespace Ellavan.ALE.Services.Examining.Remoting
{
    /// <summary>
    /// The origin reasons found for one source machine, with that machine's configuration.
    /// </summary>
    public class IssuesComponent<T> where T : IConfiguration
    {
        public T Configuration { get; set; }

        public OriginReasonComponent[] OriginReasons { get; set; }
    }
}
