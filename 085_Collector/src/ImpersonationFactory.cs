using AccountInfo = Ellavan.SQLA.Common.ScopeProvider.AccountInfo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.SQLA.Common.ErrorReporting;
using ELMLib.Impersonation;
using Ellavan.SQLA.Common.StateProvider;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library.Properties;

internal static class ImpersonationFactory
{
    public static Dictionary<string, IImpersonationToken> CreateTokens(
        IDictionary<string, AccountInfo> targetAccounts,
        EventWriter eventWriter)
    {
        var tokens = new Dictionary<string, IImpersonationToken>(StringComparer.InvariantCultureIgnoreCase);

        foreach (var account in targetAccounts)
        {
            try
            {
                var tokenProvider = new SQLTokenProvider(account.Value.UserName, account.Value.Password);
                tokens.Add(account.Key, tokenProvider.CreateToken());
            }
            catch (Exception e)
            {
                Trace.TraceError(string.Format("[{0}]: Can't create impersonation token. Exception: [{1}]", account, e));
                eventWriter.WriteTargetErrorEvent(account.Key,
                    string.Format(EventLogResources.PROCESSING_SERVER_ERROR, account.Key),
                    e);
            }
        }

        return tokens;
    }

    public static IImpersonationToken CreateToken(
        string serverName,
        AccountInfo accountInfo,
        EventWriter eventWriter)
    {
        IImpersonationToken token = null;

        try
        {
            var tokenProvider = new SQLTokenProvider(accountInfo.UserName, accountInfo.Password);
            token = tokenProvider.CreateToken();
        }
        catch (Exception e)
        {
            Trace.TraceError(string.Format("[{0}]: Can't create impersonation token. Exception: [{1}]", serverName, e));
            if (eventWriter != null)
                eventWriter.WriteTargetErrorEvent(serverName,
                    string.Format(EventLogResources.PROCESSING_SERVER_ERROR, serverName),
                    e);
        }

        return token;
    }

    public static State GetState(IHealthProvider healthProvider)
    {
        return healthProvider.HasErrors
            ? State.Error
            : (healthProvider.HasWarnings
                ? State.Warning
                : State.None);
    }

    public static State GetState(IHealthProvider healthProvider, Dictionary<string, State> targetStates)
    {
        var agentState = GetState(healthProvider);
        foreach (var state in targetStates)
            agentState |= state.Value;

        return agentState;
    }
}
