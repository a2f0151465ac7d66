/*
 * Holds SQL Server reporting connection settings, filled by
 * ConfigurationHelper.GetSqlReportingSettings. Its properties are plain get/set over backing
 * fields with no validation. Strings start as null until set, and the flags start as false.
 */
namespace ELMLib.Configuration
{
    public class SQLReportingSettings
    {
        private bool _enabled;
        private string _sqlServer;
        private string _dataBase;
        private bool _integratedSecurity;
        private string _user;
        private string _pass;

        /// <summary>
        /// This is set from the legacy EnableReporting attribute, which defaults to false when
        /// absent.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string SQLServer
        {
            get { return _sqlServer; }
            set { _sqlServer = value; }
        }

        public string DataBase
        {
            get { return _dataBase; }
            set { _dataBase = value; }
        }

        /// <summary>
        /// This is read from the chosen node's IsIntegratedSecurityEnabled attribute, defaulting to
        /// false, and is stored alongside User and Password without changing them.
        /// </summary>
        public bool IsIntegratedSecurityEnabled
        {
            get { return _integratedSecurity; }
            set { _integratedSecurity = value; }
        }

        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        public string Password
        {
            get { return _pass; }
            set { _pass = value; }
        }
    }
}
