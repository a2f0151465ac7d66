namespace SCMLib.Impersonation;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net;

[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
  Justification = "This class has a high priority and is going to be reworked in history logic.")]
internal class TokenProvider : ITokenProvider
{
    private readonly string _userNameAndDomain;
    private readonly string _password;

    public TokenProvider(string userNameAndDomain, string password)
    {
        _userNameAndDomain = userNameAndDomain;
        _password = password;
    }

    internal static NetworkCredential SplitDomain(string fullUserName, string password)
    {
        string foundName = fullUserName;
        string domain = null;

        // For example "DOMAIN\host$" becomes user "host$" with domain "DOMAIN". A name with two or
        // more backslashes keeps its full text and gets a null domain.
        if (foundName.Contains("\\"))
        {
            string[] parts = foundName.Split('\\');
            if (parts.Length == 2)
            {
                foundName = parts[1];
                domain = parts[0];
            }
        }

        return new NetworkCredential(foundName, password, domain);
    }

    public ImpersonationToken CreateToken()
    {
        NetworkCredential nc = SplitDomain(_userNameAndDomain, _password);

        ImpersonationToken token;
        try
        {
            // With the well-known service password, "DOMAIN\host$" splits to "host$", which ends
            // with "$" and gets a SERVICE logon. Any other password gets INTERACTIVE.
            if (ImpersonateHelper.IsServiceAccount(nc))
            {
                token = ImpersonateHelper.CreateImpersonationToken(nc.UserName, nc.Domain, _password, (int)ImpersonationData.LogonType.SERVICE);
            }
            else
            {
                token = ImpersonateHelper.CreateImpersonationToken(nc.UserName, nc.Domain, _password, (int)ImpersonationData.LogonType.INTERACTIVE);
            }
        }
        catch (Win32Exception e)
        {
            Tracer.TraceFormatInfo("First attempt of creating impersonation token failed. The exception:{0}", e);
            // A failure here is not caught, so the second Win32Exception reaches the caller, while
            // the first one is only traced.
            token = ImpersonateHelper.CreateImpersonationToken(nc.UserName, nc.Domain, _password, (int)ImpersonationData.LogonType.NEW_CREDENTIALS);
        }

        return token;
    }
}
