using System;

namespace Ellavan.ADA.Exchange
{
    public static class ExchangeSettings
    {
        /// <summary>The audited system of Exchange tasks in the configuration server.</summary>
        public static readonly Guid ExchangAuditedSystemGuid = new Guid("5e4e0b2c-6f0d-4d8e-9a43-2f4c1b7d9a02");
    }
}
