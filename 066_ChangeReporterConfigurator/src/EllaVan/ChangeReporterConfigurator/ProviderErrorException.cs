/*
 * An exception that tags an error with the name of the provider it came from.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class ProviderErrorException : Exception
    {
        private string _providerName = string.Empty;

        /// <summary>
        /// Copies the given exception's message and its inner exception instead of nesting the
        /// given exception itself, so that exception's own type and stack trace are not kept. A
        /// null exception throws NullReferenceException.
        /// </summary>
        public ProviderErrorException(Exception exception, string providerName)
            : base(exception.Message, exception.InnerException)
        {
            ProviderName = providerName;

        }

        public string ProviderName
        {
            get
            {
                return _providerName;
            }

            private set
            {
                _providerName = value;
            }
        }
    }    
}
