/*
 * Converts a principal name to its NT4 form while running under an impersonation built from the
 * user name and password given at construction, and undoes that impersonation after each call.
 */
namespace EllaVan.SQLReportViewer
{
    using EllaVan.CommonHelper;

    internal class Nt4PrincipalNameConvertor : INt4PrincipalNameConvertor
    {
        private readonly string _userName;
        private readonly string _password;

        public Nt4PrincipalNameConvertor(string userName, string password)
        {
            this._userName = userName;
            this._password = password;
        }

        public string Nt4PrincipalName(string principalName)
        {
            var impersonator = new ELMLib.Impersonation.ImpersonatorFactory().CreateDataBaseImpersonator(true, this._userName, ELMLib.SecureStringServices.StringToSecureString(this._password));
            // Impersonate runs before the try, so Undo is reached only after impersonation has
            // started, including when the conversion throws.
            impersonator.Impersonate();
            try
            {
                return EllaVan.CommonHelper.Principal.Nt4PrincipalName(principalName);
            }
            finally
            {
                impersonator.Undo();
            }
        }
    }
}
