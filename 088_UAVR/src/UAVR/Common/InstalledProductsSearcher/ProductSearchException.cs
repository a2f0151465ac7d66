using System;

namespace UAVR.Common.InstalledProductsSearcher
{
    public class ProductSearchException : Exception
    {
        public ProductSearchException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
