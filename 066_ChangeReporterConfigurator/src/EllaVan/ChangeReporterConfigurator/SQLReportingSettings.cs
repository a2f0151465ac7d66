/*
 * Holds the settings for SQL reporting (server, database, credentials, report server addresses and
 * flags), raises a separate change event whenever any of nine properties is assigned, and turns
 * those values into SqlClient connection strings. Consumers subscribe to the events to react to
 * edits; the settings are compared with two Equals overloads that apply different rules, and
 * copied with Clone.
 */
using System;
using System.Data.SqlClient;

namespace EllaVan.ChangeReporterConfigurator
{
    [Serializable]
    public class SQLReportingSettings : ICloneable
    {
        public const string CommonDatabaseName = "Ellavan_CommonDB";

        public SQLReportingSettings()
        {
        }

        /// <summary>
        /// Each event below is raised by its property setter on every assignment, even when the new
        /// value equals the old one.
        /// </summary>
        public event EventHandler SQLReportingEnabledChanged;

        public event EventHandler SQLServerChanged;

        public event EventHandler DataBaseChanged;

        public event EventHandler SRSReportServerChanged;

        public event EventHandler SRSReportManagerChanged;

        public event EventHandler UserChanged;

        public event EventHandler PasswordChanged;

        public event EventHandler IsIntegratedSecurityEnabledChanged;

        public event EventHandler OverwriteDataSourceChanged;

        /// <summary>
        /// Each On... method copies the delegate to a local first, so the null check and the Invoke
        /// use the same delegate even if a handler unsubscribes in between.
        /// </summary>
        protected void OnSQLReportingEnabledChanged()
        {
            var handler = SQLReportingEnabledChanged;
            handler?.Invoke(this, new EventArgs());
        }

        protected void OnSQLServerChanged()
        {
            var handler = SQLServerChanged;
            handler?.Invoke(this, new EventArgs());
        }

        protected void OnDataBaseChanged()
        {
            var handler = DataBaseChanged;
            handler?.Invoke(this, new EventArgs());
        }

        protected void OnSRSReportServerChanged()
        {
            var handler = SRSReportServerChanged;
            handler?.Invoke(this, new EventArgs());
        }

        protected void OnSRSReportManagerChanged()
        {
            var handler = SRSReportManagerChanged;
            handler?.Invoke(this, new EventArgs());
        }

        protected void OnUserChanged()
        {
            var handler = UserChanged;
            handler?.Invoke(this, new EventArgs());
        }

        protected void OnPasswordChanged()
        {
            var handler = PasswordChanged;
            handler?.Invoke(this, new EventArgs());
        }

        protected void OnIsIntegratedSecurityEnabledChanged()
        {
            var handler = IsIntegratedSecurityEnabledChanged;
            handler?.Invoke(this, new EventArgs());
        }

        protected void OnOverwriteDataSourceChanged()
        {
            var handler = OverwriteDataSourceChanged;
            handler?.Invoke(this, new EventArgs());
        }

        private bool _SQLReportingEnabled;
        public bool SQLReportingEnabled
        {
            get { return _SQLReportingEnabled; }
            set
            {
                _SQLReportingEnabled = value;
                OnSQLReportingEnabledChanged();
            }
        }

        private string _SQLServer = string.Empty;
        public string SQLServer
        {
            get { return _SQLServer; }
            set
            {
                _SQLServer = value;
                OnSQLServerChanged();
            }
        }

        private string _DataBase = string.Empty;
        public string DataBase
        {
            get { return _DataBase; }
            set
            {
                _DataBase = value;
                OnDataBaseChanged();
            }
        }

        private string _SRSReportServer = string.Empty;
        public string SRSReportServer
        {
            get { return _SRSReportServer; }
            set { _SRSReportServer = value; OnSRSReportServerChanged(); }
        }

        private string _SRSReportManager = string.Empty;
        public string SRSReportManager
        {
            get { return _SRSReportManager; }
            set
            {
                _SRSReportManager = value;
                OnSRSReportManagerChanged();
            }
        }

        private string _User = string.Empty;
        public string User
        {
            get { return _User; }
            set
            {
                _User = value;
                OnUserChanged();
            }
        }

        /// <summary>
        /// Holds the value after AD_Utils.EncodeString; the Password getter passes it back through
        /// DecodeString, so callers only ever see the decoded text.
        /// </summary>
        private string _Password = string.Empty;
        public string Password
        {
            get { return PrivaLio.AD_Utils.DecodeString(_Password); }
            set
            {
                _Password = PrivaLio.AD_Utils.EncodeString(value);
                OnPasswordChanged();
            }
        }

        private bool _IntegratedSecurity;
        public bool IsIntegratedSecurityEnabled
        {
            get { return _IntegratedSecurity; }
            set
            {
                _IntegratedSecurity = value;
                OnIsIntegratedSecurityEnabledChanged();
            }
        }

        /// <summary>
        /// Defaults to true, unlike the other flags, which start false.
        /// </summary>
        private bool _OverwriteDataSource = true;
        public bool OverwriteDataSource
        {
            get { return _OverwriteDataSource; }
            set
            {
                _OverwriteDataSource = value;
                OnOverwriteDataSourceChanged();
            }
        }

        /// <summary>
        /// Uses initialCatalog when one is given and falls back to DataBase when it is null, so
        /// GetConnectionString("other") points at "other" while GetConnectionString() uses
        /// DataBase.
        /// </summary>
        public string GetConnectionString(string initialCatalog = null)
        {
            var result = new SqlConnectionStringBuilder()
            {
                DataSource = SQLServer,
                InitialCatalog = initialCatalog ?? DataBase,
                IntegratedSecurity = IsIntegratedSecurityEnabled
            };
            // User ID and Password are written only for SQL authentication; with integrated
            // security they are left out and the Windows identity is used. Password here is the
            // decoded value from the getter.
            if (!IsIntegratedSecurityEnabled)
            {
                result.UserID = User;
                result.Password = Password;
            }
            // Tags the connection with the application name so it can be identified on the server
            // side.
            result.ApplicationName = Variables.ApplicationName;
            return result.ConnectionString;
        }

        /// <summary>
        /// Builds a string with only Data Source and Initial Catalog, with no security or
        /// credential keys and no application name.
        /// </summary>
        public string GetBasicConnectionString()
        {
            var result = new SqlConnectionStringBuilder();
            result.DataSource = SQLServer;
            result.InitialCatalog = DataBase;
            return result.ConnectionString;
        }

        /// <summary>
        /// Reached when the static type is object, for example from collections. Compares strings
        /// case-sensitively and ignores SQLReportingEnabled, so two instances differing only in
        /// that flag are equal here.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var other = obj as SQLReportingSettings;
            if (other == null) return false;
            return SQLServer == other.SQLServer && IsIntegratedSecurityEnabled == other.IsIntegratedSecurityEnabled && User == other.User && Password == other.Password
                   && DataBase == other.DataBase && SRSReportServer == other.SRSReportServer && SRSReportManager == other.SRSReportManager && OverwriteDataSource == other.OverwriteDataSource;
        }

        /// <summary>
        /// Chosen by overload resolution when the argument's static type is SQLReportingSettings.
        /// Unlike the override above, it includes SQLReportingEnabled and compares strings ignoring
        /// case, so "SRV" and "srv" match. It calls Equals on this instance's strings, so none of
        /// them may be null; the fields start as string.Empty.
        /// </summary>
        public bool Equals(SQLReportingSettings settings)
        {
            if (settings == null) return false;
            if (SQLReportingEnabled != settings.SQLReportingEnabled) return false;
            return SQLServer.Equals(settings.SQLServer, StringComparison.OrdinalIgnoreCase) && IsIntegratedSecurityEnabled == settings.IsIntegratedSecurityEnabled
                   && User.Equals(settings.User, StringComparison.OrdinalIgnoreCase) && Password.Equals(settings.Password, StringComparison.OrdinalIgnoreCase)
                   && DataBase.Equals(settings.DataBase, StringComparison.OrdinalIgnoreCase) && SRSReportServer.Equals(settings.SRSReportServer, StringComparison.OrdinalIgnoreCase)
                   && SRSReportManager.Equals(settings.SRSReportManager, StringComparison.OrdinalIgnoreCase) && OverwriteDataSource == settings.OverwriteDataSource;
        }

        /// <summary>
        /// Combines only server, database, integrated security, user and password, each string
        /// lowercased first so values that differ only in case hash alike; the SRS addresses and
        /// the two boolean flags other than integrated security play no part.
        /// </summary>
        public override int GetHashCode()
        {
            return SQLServer.ToLower().GetHashCode()
                   ^ DataBase.ToLower().GetHashCode()
                   ^ IsIntegratedSecurityEnabled.GetHashCode()
                   ^ User.ToLower().GetHashCode()
                   ^ Password.ToLower().GetHashCode();
        }

        /// <summary>
        /// Plain fields behind ReportServerUserName and ReportServerPassword: these raise no change
        /// events and are stored as given, unlike Password.
        /// </summary>
        private string reportServerUserName = string.Empty;

        public string ReportServerUserName
        {
            get { return reportServerUserName; }
            set { reportServerUserName = value; }
        }

        private string reportServerPassword = string.Empty;

        public string ReportServerPassword
        {
            get { return reportServerPassword; }
            set { reportServerPassword = value; }
        }

        private string _originalSqlServerName = string.Empty;
        private string _defaultDatabaseName;

        public string DefaultDatabaseName
        {
            get { return _defaultDatabaseName; }
            set { _defaultDatabaseName = value; }
        }

        /// <summary>
        /// Copies through the public setters, so the copy's change events fire during construction,
        /// though nothing can be subscribed to them yet. Password is read decoded and set again, so
        /// the copy holds it in encoded form as well. Subscribers of this instance are not carried
        /// over.
        /// </summary>
        public SQLReportingSettings Clone()
        {
            var result = new SQLReportingSettings();
            result.SQLServer = SQLServer;
            result.DataBase = DataBase;
            result.User = User;
            result.Password = Password;
            result.IsIntegratedSecurityEnabled = IsIntegratedSecurityEnabled;
            result.SRSReportServer = SRSReportServer;
            result.SRSReportManager = SRSReportManager;
            result.OverwriteDataSource = OverwriteDataSource;
            result.SQLReportingEnabled = SQLReportingEnabled;
            result.DefaultDatabaseName = DefaultDatabaseName;
            result.ReportServerPassword = ReportServerPassword;
            result.ReportServerUserName = ReportServerUserName;
            return result;
        }

        /// <summary>
        /// Explicit interface implementation so ICloneable callers get the same copy, while direct
        /// callers receive the typed SQLReportingSettings without a cast.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
