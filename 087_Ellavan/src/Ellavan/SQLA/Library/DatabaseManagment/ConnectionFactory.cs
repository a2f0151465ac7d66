/*
 * Builds impersonated SQL Server connections from tokens registered per server id and per
 * availability group id. Tokens come in through the constructor's dictionary, AddToken or
 * AddAgToken, and each later connection request looks its token up by key. Every registration and
 * lookup runs under one lock, so both maps can be shared across threads. A missing registration
 * throws InvalidOperationException rather than returning null.
 */
using System;
using System.Collections.Generic;
using Ellavan.SQLA.Common;
using ELMLib.Impersonation;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    public class ConnectionFactory : IDisposable
    {
        private readonly object _tokensLock = new object();
        /// <summary>
        /// Keyed by server id; the caller's dictionary is kept as given, so AddToken writes into
        /// that same instance.
        /// </summary>
        private readonly IDictionary<string, IImpersonationToken> _tokens;
        /// <summary>
        /// Maps an availability group id to its endpoint and token.
        /// </summary>
        private readonly IDictionary<string, AgEndpoint> _agTokens = new Dictionary<string, AgEndpoint>();

        public ConnectionFactory(IDictionary<string, IImpersonationToken> tokens)
        {
            if (null == tokens)
                throw new ArgumentNullException("tokens");
            _tokens = tokens;
        }

        /// <summary>
        /// Null token values are skipped; the dictionary itself is left populated.
        /// </summary>
        public void Dispose()
        {
            lock (_tokensLock)
                foreach (var token in _tokens)
                    token.Value?.Dispose();
        }

        public void AddAgToken(string agId, string endpoint, IImpersonationToken token)
        {
            lock (_tokensLock)
            {
                // The first registration for an id wins; later calls with the same id are ignored
                // without error.
                if (!_agTokens.ContainsKey(agId))
                {
                    var agEndpoint = new AgEndpoint();
                    agEndpoint.SetEndpoint(endpoint);
                    agEndpoint.SetToken(token);
                    _agTokens.Add(agId, agEndpoint);
                }
            }
        }

        public void AddToken(IServer server, IImpersonationToken token)
        {
            lock (_tokensLock)
            {
                // As with group tokens, a second token for an existing server id is silently
                // dropped.
                if (!_tokens.ContainsKey(server.Id))
                    _tokens.Add(server.Id, token);
            }
        }

        public ISqlConnectionWrapper CreateConnection(string server)
        {
            return CreateConnection(server, Constants.MasterDbName);
        }

        public ISqlConnectionWrapper CreateConnection(IServer server)
        {
            return CreateConnection(server.Name, server.Id, Constants.MasterDbName);
        }

        public ISqlConnectionWrapper CreateConnection(string server, string db)
        {
            // The server name doubles as the lookup key, so this finds only tokens stored under a
            // key equal to the name.
            return CreateConnection(server, server, db);
        }

        private ISqlConnectionWrapper CreateConnection(string name, string id, string db)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException("id");
            if (string.IsNullOrEmpty(db))
                throw new ArgumentNullException("db");
            // Built outside the lock; only the token lookup is held under it.
            var nativeConnStr = GetClearConnectionString(name, db);
            lock (_tokensLock)
            {
                if (_tokens.ContainsKey(id))
                    return new ImpersonateSqlConnection(_tokens[id], nativeConnStr);
            }
            throw new InvalidOperationException("Impersonation information not found for server " + name);
        }

        public ISqlConnectionWrapper CreateAgConnection(string agId)
        {
            if (string.IsNullOrEmpty(agId))
                throw new ArgumentNullException("agId");
            lock (_tokensLock)
            {
                if (_agTokens.ContainsKey(agId))
                {
                    var tokenInfo = _agTokens[agId];
                    // The connection is created while still holding the lock, using the stored
                    // endpoint rather than the server name.
                    return CreateAgConnetion(tokenInfo.GetEndpoint(), tokenInfo.GetToken());
                }
            }
            throw new InvalidOperationException("Impersonation information not found for availability group " + agId);
        }

        public ISqlConnectionWrapper CreateAgConnection(IServer server)
        {
            // Group members connect through the group's endpoint; others use the name-keyed
            // lookup, so a standalone server named SQL01 needs a token stored under key SQL01, not
            // under its Id.
            return server.IsAgMember ? CreateAgConnection(server.GroupId) : CreateConnection(server.Name);
        }

        /// <summary>
        /// Takes the token directly, consulting neither dictionary nor the lock.
        /// </summary>
        public ISqlConnectionWrapper CreateAgConnetion(string endpoint, IImpersonationToken token)
        {
            var nativeConnStr = GetClearAgConnectionString(endpoint, Constants.MasterDbName);
            return new ImpersonateSqlConnection(token, nativeConnStr);
        }

        private string GetClearConnectionString(string srv, string db)
        {
            var str = string.Format(ResourceStrings.ResourceText04(), srv, db);
            return str;
        }

        private string GetClearAgConnectionString(string endpoint, string db)
        {
            // Connects over TCP to the endpoint with Windows integrated authentication and sets
            // the connection's application name.
            var str = "Data Source=tcp:"+ endpoint +";Initial Catalog=" + db + ";Integrated Security=SSPI;Application Name=\"" + Constants.SqlaNameForSql + "\"";
            return str;
        }

        /// <summary>
        /// Pairs an availability group endpoint with the token used to reach it.
        /// </summary>
        private sealed class AgEndpoint
        {
            private string _endpoint;
            private IImpersonationToken _token;

            public string GetEndpoint()
            {
                return _endpoint;
            }

            public void SetEndpoint(string val)
            {
                _endpoint = val;
            }

            public IImpersonationToken GetToken()
            {
                return _token;
            }

            public void SetToken(IImpersonationToken val)
            {
                _token = val;
            }
        }
    }
}
