namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Класс описывает детали учетных данных панели Credentials
    /// </summary>
    public class CredentialDetail : Detail
    {
        /// <summary>
        /// Fields start as empty strings, never null, so a credential detail built here can be read
        /// before any value is filled in.
        /// </summary>
        public CredentialDetail()
        {

        }

        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Fixed per class so that consumers can switch on the detail kind without type checks.
            get
            {
                return DetailsType.Credential;
            }
        }

        /// <summary>
        /// Credential ID
        /// </summary>
        public string credential_id = string.Empty;

        /// <summary>
        /// Identity
        /// </summary>
        public string credential_identity = string.Empty;

        /// <summary>
        /// Create date
        /// </summary>
        public string create_date = string.Empty;

        /// <summary>
        /// Modify date
        /// </summary>
        public string modify_date = string.Empty;
    }
}
