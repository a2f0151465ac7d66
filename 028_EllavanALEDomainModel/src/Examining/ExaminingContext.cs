using System.Threading;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Security;

namespace Ellavan.ALE.DomainModel.Examining
{
    /// <summary>
    /// Holds the domain, the client account and the cancellation token for one lockout examination.
    /// </summary>
    public class ExaminingContext
    {
        private readonly IDomain _domain;
        private readonly User _client;
        private readonly string _clientDnsName;
        private readonly string _clientNetbiosName;
        private readonly CancellationToken _token;

        public ExaminingContext(IDomain domain, User client, CancellationToken token)
        {
            _domain = domain;
            _client = client;
            _token = token;
            
            // The client's name is built twice, once with the DNS domain name and once with the
            // NetBIOS name, so it can be matched in either form.
            _clientDnsName = User.MakeNTName(domain.Context.DomainName, client.Name);
            _clientNetbiosName = User.MakeNTName(domain.Context.NetbiosDomainName, client.Name);
        }

        /// <summary>
        /// Возвращает текущий домен.
        /// </summary>
        public IDomain Domain => _domain;

        /// <summary>
        /// Возвращает учетную запись клиента.
        /// </summary>
        public User Client => _client;

        /// <summary>
        /// Возвращает полное DNS доменное имя клиента.
        /// </summary>
        public string DnsClientName => _clientDnsName;

        /// <summary>
        /// Возвращает NetBIOS доменное имя пользователя.
        /// </summary>
        public string NetbiosClientName => _clientNetbiosName;

        /// <summary>
        /// Настроенные в ALE профиле учетные данные.
        /// </summary>
        public Credentials Credentials => Domain.Context.AdminCredentials;

        /// <summary>
        /// Отмена запроса.
        /// </summary>
        public CancellationToken CancellationToken => _token;
    }
}
