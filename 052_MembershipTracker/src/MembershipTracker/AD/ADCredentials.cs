/*
 * Immutable set of bind settings: user name, password and authentication type are written once in
 * the constructor through private setters and only exposed through read-only properties.
 * DirectoryService passes all three to a DirectoryEntry when credentials are given.
 */
namespace MembershipTracker.AD {
    public class ADCredentials {
        private string userName;
        private string password;
        private System.DirectoryServices.AuthenticationTypes authType;
        /// <summary>
        /// Binds the way a DirectoryEntry does by default (Secure).
        /// </summary>
        public ADCredentials(string userName, string password) : this(userName, password, System.DirectoryServices.AuthenticationTypes.Secure) {
        }
        /// <summary>
        /// No value is checked, so null user name and password are stored as they are.
        /// </summary>
        public ADCredentials(string userName, string password, System.DirectoryServices.AuthenticationTypes authType) {
            SetUserName(userName);
            SetPassword(password);
            SetAuthType(authType);
        }
        public string UserName {
            get {
                return userName;
            }
        }
        private void SetUserName(string value) {
            userName = value;
        }
        public string Password {
            get {
                return password;
            }
        }
        private void SetPassword(string value) {
            password = value;
        }
        public System.DirectoryServices.AuthenticationTypes AuthType {
            get {
                return authType;
            }
        }
        private void SetAuthType(System.DirectoryServices.AuthenticationTypes value) {
            authType = value;
        }
    }
}
