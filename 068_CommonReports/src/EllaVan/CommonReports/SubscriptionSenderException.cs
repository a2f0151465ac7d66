using System;

namespace EllaVan.CommonReports
{
    /// <summary>
    /// Представляет ошибку, возникшую при вызове метода рассылки.
    /// </summary>
    public partial class SubscriptionSenderException : Exception
    {
        /// <summary>
        /// Выбрасывает исключение.
        /// </summary>
        /// <param name="message">Описывает ошибку.</param>
        /// <param name="innerException">Исключение, возникшее при рассылке.</param>
        public static void Throw(string message, Exception innerException)
        {
            // Always throws. The given exception becomes InnerException, so the original stack
            // trace stays reachable.
            throw new SubscriptionSenderException(message, innerException);
        }
    }
}
