/*
 * Static helpers that query Active Directory through two APIs: DirectoryEntry/DirectorySearcher
 * binds and raw LdapConnection requests. The SPN search for a Domain first locates one domain
 * controller and hands its name to the server-based overload. That overload, like the LDAP-based
 * canonical-name search, uses the server's default naming context, read by
 * GetDefaultNamingContext, as the subtree search base. Distinguished names and SIDs pass through
 * EscapeLdapFilterValue before entering a filter, while the SPN value is inserted raw so that
 * wildcards in it stay active.
 */
using FSCRLib.ClusterManagement.Wrapper;
using FSCRLib.ServerAnalysis;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;

namespace FSCRLib.ClusterManagement
{
  [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
  internal static class ADHelper
  {
    /// <summary>
    /// Asks for any one domain controller of the given domain and queries it. The result is
    /// whatever the server overload returns for that controller.
    /// </summary>
    public static List<string> SearchServersBySpn(string servicePrincipalName, System.DirectoryServices.ActiveDirectory.Domain domain)
    {
      System.DirectoryServices.ActiveDirectory.DirectoryContext context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, domain.Name);
      return ADHelper.SearchServersBySpn(servicePrincipalName, System.DirectoryServices.ActiveDirectory.DomainController.FindOne(context).Name);
    }

    public static SearchResultCollection SearchByCanonicalName(string distinguishedName, System.DirectoryServices.ActiveDirectory.DirectoryContextType targetContextType, string targetContextName)
    {
      System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new System.DirectoryServices.ActiveDirectory.DirectoryContext(targetContextType, targetContextName));
      DirectoryEntry searchRoot = (DirectoryEntry) null;
      DirectorySearcher directorySearcher = (DirectorySearcher) null;
      try
      {
        searchRoot = domain.GetDirectoryEntry();
        // Matches a computer or group whose distinguishedName equals the escaped input; only
        // sAMAccountName and objectSid are loaded.
        string filter = Funcs.Formatter("(&(distinguishedName={0})(|(objectClass=computer)(objectClass=group)))", new object[1]
        {
          (object) ADHelper.EscapeLdapFilterValue(distinguishedName)
        });
        directorySearcher = new DirectorySearcher(searchRoot, filter, new string[2]
        {
          "sAMAccountName",
          "objectSid"
        })
        {
          // Setting a page size turns on paged retrieval, so results arrive in pages of 1000
          // entries.
          PageSize = 1000
        };
        return directorySearcher.FindAll();
      }
      finally
      {
        if (searchRoot != null)
          searchRoot.Dispose();
        if (directorySearcher != null)
          directorySearcher.Dispose();
      }
    }

    public static SearchResultEntryCollection SearchByCanonicalName(string distinguishedName, string ldapServerFqdn)
    {
      using (LdapConnection ldapConnection = new LdapConnection(ldapServerFqdn))
      {
        // Negotiate authentication is used here, while the server-based SPN search below uses
        // Kerberos.
        ldapConnection.AuthType = AuthType.Negotiate;
        string filter = Funcs.Formatter("(&(distinguishedName={0})(|(objectClass=computer)(objectClass=group)))", new object[1]
        {
          (object) ADHelper.EscapeLdapFilterValue(distinguishedName)
        });
        string[] strArray = new string[2]
        {
          "sAMAccountName",
          "objectSid"
        };
        SearchRequest request = new SearchRequest(ADHelper.GetDefaultNamingContext(ldapServerFqdn), filter, System.DirectoryServices.Protocols.SearchScope.Subtree, strArray);
        return ((SearchResponse) ldapConnection.SendRequest((DirectoryRequest) request)).Entries;
      }
    }

    /// <summary>
    /// Binds the global catalog root and searches under each of its children in turn for an object
    /// whose objectSid equals the escaped SID. The first hit's distinguishedName, with any trailing
    /// '/' removed, goes to domainFqdn and true is returned. If no child has a match, domainFqdn
    /// stays null and the result is false.
    /// </summary>
    public static bool TryFindFqdnBySidInCurrentForest(string sid, out string domainFqdn)
    {
      domainFqdn = (string) null;
      using (DirectoryEntry directoryEntry = new DirectoryEntry("GC:"))
      {
        foreach (DirectoryEntry child in (IEnumerable) directoryEntry.Children)
        {
          using (DirectorySearcher directorySearcher = new DirectorySearcher(child, Funcs.Formatter("(objectSid={0})", new object[1]
          {
            (object) ADHelper.EscapeLdapFilterValue(sid)
          }), new string[1]{ "distinguishedName" }))
          {
            SearchResult searchResult = directorySearcher.FindOne();
            if (searchResult != null && searchResult.Properties["distinguishedName"].Count > 0)
            {
              domainFqdn = searchResult.Properties["distinguishedName"][0].ToString().TrimEnd('/');
              return true;
            }
          }
        }
      }
      return false;
    }

    public static List<string> SearchServersBySpn(string servicePrincipalName, string ldapServerFqdn)
    {
      List<string> stringList = new List<string>();
      using (LdapConnection ldapConnection = new LdapConnection(ldapServerFqdn))
      {
        ldapConnection.AuthType = AuthType.Kerberos;
        string filter = Funcs.Formatter("(&(objectClass=computer)(servicePrincipalName=*{0}*))", new object[1]
        {
          (object) servicePrincipalName
        });
        string[] strArray = new string[1]
        {
          "sAMAccountName"
        };
        SearchRequest request = new SearchRequest(ADHelper.GetDefaultNamingContext(ldapServerFqdn), filter, System.DirectoryServices.Protocols.SearchScope.Subtree, strArray);
        foreach (SearchResultEntry searchResultEntry in ((SearchResponse) ldapConnection.SendRequest((DirectoryRequest) request)).Entries)
        {
          Tracer.TraceFormatInfo("found at {0} {1}", new object[2]
          {
            (object) ldapServerFqdn,
            (object) searchResultEntry.DistinguishedName
          });
          DirectoryAttribute attribute = searchResultEntry.Attributes["sAMAccountName"];
          // Entries without sAMAccountName are skipped; for a multi-valued attribute only the
          // first value is kept.
          if (attribute.Count > 0)
          {
            stringList.Add((string) attribute.GetValues(typeof (string))[0]);
            Tracer.TraceFormatInfo("Found {0}: {1}", new object[2]
            {
              (object) servicePrincipalName,
              (object) stringList[stringList.Count - 1]
            });
          }
        }
      }
      return stringList;
    }

    public static string GetDefaultNamingContext(string ldapServerFqdn)
    {
      using (DirectoryEntry directoryEntry = new DirectoryEntry(Funcs.Formatter("LDAP://{0}", new object[1]
      {
        (object) ldapServerFqdn
      })))
        return (string) directoryEntry.Properties["defaultNamingContext"].Value;
    }

    public static string GetGcDefaultNamingContext(string gcServerFqdn)
    {
      using (DirectoryEntry directoryEntry = new DirectoryEntry(Funcs.Formatter("GC://{0}", new object[1]
      {
        (object) gcServerFqdn
      })))
        return (string) directoryEntry.Properties["defaultNamingContext"].Value;
    }

    public static string GetGcRootDomainNamingContext(string gcServerFqdn)
    {
      using (DirectoryEntry directoryEntry = new DirectoryEntry(Funcs.Formatter("GC://{0}", new object[1]
      {
        (object) gcServerFqdn
      })))
        return (string) directoryEntry.Properties["rootDomainNamingContext"].Value;
    }

    public static string GetConfigurationNamingContext(string ldapServerFqdn)
    {
      using (DirectoryEntry directoryEntry = new DirectoryEntry(Funcs.Formatter("LDAP://{0}", new object[1]
      {
        (object) ldapServerFqdn
      })))
        return (string) directoryEntry.Properties["configurationNamingContext"].Value;
    }

    public static IEnumerable<string> EnumeratePartitions(string gcServerFqdn)
    {
      List<string> stringList = new List<string>();
      using (DirectoryEntry directoryEntry1 = new DirectoryEntry(Funcs.Formatter("LDAP://{0}/CN=Partitions,{1}", new object[2]
      {
        (object) gcServerFqdn,
        (object) ADHelper.GetConfigurationNamingContext(gcServerFqdn)
      })))
      {
        DirectoryEntry child1 = directoryEntry1.Children.Find("CN=Partitions");
        try
        {
          foreach (DirectoryEntry child2 in child1.Children)
            stringList.AddRange((IEnumerable<string>) ServerHelper.GetPropertyValues<string>((IDictionary) child2.Properties, "nCName"));
        }
        finally
        {
          if (child1 != null)
            child1.Dispose();
        }
      }
      return (IEnumerable<string>) stringList;
    }

    /// <summary>
    /// Passes the input to TranslateName with the two name formats in the order shown and a
    /// 1024-character buffer whose capacity serves as the in/out size. A false return becomes a
    /// Win32Exception carrying the last Win32 error.
    /// </summary>
    private static string LdapPathFromDistinguishedName(string distinguishedName)
    {
      StringBuilder lpTargetDomainName = new StringBuilder(1024);
      int nSize = lpTargetDomainName.Capacity;
      if (!NativeMethods.TranslateName(distinguishedName, ExtendedNameFormat.NameDnsDomain, ExtendedNameFormat.NameFullyQualifiedDN, lpTargetDomainName, ref nSize))
        throw new Win32Exception(Marshal.GetLastWin32Error());
      return lpTargetDomainName.ToString();
    }

    /// <summary>
    /// Replaces the five characters that have meaning in an LDAP filter value with a backslash and
    /// two hex digits, so the value can only match literally. Null or empty input is returned as
    /// is. Example: a*(b) becomes a\2a\28b\29.
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
      if (string.IsNullOrEmpty(value))
        return value;
      StringBuilder builder = new StringBuilder(value.Length);
      foreach (char ch in value)
      {
        switch (ch)
        {
          case '\\':
            builder.Append("\\5c");
            break;
          case '*':
            builder.Append("\\2a");
            break;
          case '(':
            builder.Append("\\28");
            break;
          case ')':
            builder.Append("\\29");
            break;
          case '\0':
            builder.Append("\\00");
            break;
          default:
            builder.Append(ch);
            break;
        }
      }
      return builder.ToString();
    }
  }
}
