using System;

namespace PrivaLio.SqlServerManagement
{
    public partial class WMIProviderNotAvailableException
    {
        public WMIProviderNotAvailableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
