/*
 * Exception for a user or group id that a site cannot resolve, carrying the SiteKey and numeric
 * principal id, which only the constructors set; as an ArgumentException it is also caught by
 * handlers of that base type.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit
{
  internal class PrincipalNotFoundException : ArgumentException
  {
      public PrincipalNotFoundException(SiteKey siteKey, int principalId, string message) :
      base(message)
    {
      SiteKey     = siteKey;
      PrincipalId = principalId;
    }

    public PrincipalNotFoundException(
      SiteKey siteKey,
      int principalId,
      string message,
      Exception innerException)
      : base(message, innerException)
    {
      SiteKey     = siteKey;
      PrincipalId = principalId;
    }

    public SiteKey SiteKey { get; private set; }
    public int PrincipalId { get; private set; }
  }
}
