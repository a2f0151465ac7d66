/*
 * Shared library-wide declarations: licensing and trace enums, Active Directory account-flag and
 * SID-type enums, small interfaces for report building, impersonation tokens, trace-file opening
 * and collector paths, and the node and attribute names used in the configuration store. None of
 * it holds state or runs logic. The types only fix values and contracts that other code implements
 * or reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Ellavan.PEA.Library.Events;
using Ellavan.PEA.Library.License;
using PrivaLio;
using ImpersonationToken = ELMLib.Impersonation.ImpersonationToken;

namespace Ellavan.PEA.Library
{
    #region Licensing

    /// <summary>
    /// Kind of managed object for licensing; None is the first member, so it is the value 0 and the
    /// default of any field of this type.
    /// </summary>
    public enum MoType
    {
        None,
        Domian,
        OU
    }

    #endregion Licensing

    #region EnterpriseApplicationAdapter

    /// <summary>
    /// Abstract builder: a subclass turns a header, given as a dictionary of column entries, and
    /// rows of cell strings into the single report string that GetReport returns; the output format
    /// is left to the subclass.
    /// </summary>
    public abstract class ReportBuilder
    {
        public abstract void BuildHeader(IDictionary<string, string> columns);
        public abstract void BuildRow(IEnumerable<string> cells);
        public abstract string GetReport();
    }

    #endregion EnterpriseApplicationAdapter

    /// <summary>
    /// Values rise with verbosity from Off (0) to Debug (5), so a numeric comparison such as level
    /// &gt;= Warning selects Warning and every more detailed level.
    /// </summary>
    public enum RichTraceLevel
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Verbose = 4,
        Debug = 5
    }
    /// <summary>
    /// Each member is a single bit (2 = 0x2, 65536 = 0x10000, 262144 = 0x40000), so a combined
    /// account-control integer can be tested per flag with a bitwise AND; the Description text
    /// gives a display label.
    /// </summary>
    public enum AdObjectFlags : int
    {
        [Description("Account disabled")]
        UfAccountdisable = 2,
        [Description("Smart card required")]
        UfSmartcardRequred = 262144,
        [Description("Password Never Expires")]
        UfDontExpirePasswd = 65536
    }

    #region Impersonation

    /// <summary>
    /// Supplies a new impersonation token per call; the token type is the one aliased from ELMLib
    /// in the using directives.
    /// </summary>
    public interface ITokenProvider
    {
        ImpersonationToken CreateToken();
    }
    #endregion Impersonation



    public interface ITraceFileOperator
    {
        /// <summary>
        /// Takes the FileSecurity together with the path, so the caller decides the access rules
        /// the opened trace file gets.
        /// </summary>
        FileStream OpenTraceFile(string traceFile, System.Security.AccessControl.FileSecurity fileSec);
    }

    #region WMI
    /// <summary>
    /// Only the first member is numbered and the rest count up by one, so SidTypeGroup is 2 and
    /// SidTypeLabel is 10; this matters when an int from native or WMI code is cast to this enum.
    /// </summary>
    public enum SidNameUse : int
    {
        SidTypeUser = 1,
        SidTypeGroup,
        SidTypeDomain,
        SidTypeAlias,
        SidTypeWellKnownGroup,
        SidTypeDeletedAccount,
        SidTypeInvalid,
        SidTypeUnknown,
        SidTypeComputer,
        SidTypeLabel
    }
    #endregion

    /// <summary>
    /// Adds per-data-source folders, keyed by the data source Guid, to the base and resolved data
    /// paths inherited from IDataPathResolver.
    /// </summary>
    public interface ICollectorPathsProvider : Ellavan.Common.DataPathResolver.IDataPathResolver
    {
        string GetLogsPath(Guid dataSourceGuid);
        string GetShortTermPath(Guid dataSourceGuid);
    }
    /// <summary>
    /// Names of nodes and attributes in the configuration store. Only ConfigurationRootName and
    /// LegacyASRootName begin with a backslash; the others are bare names.
    /// </summary>
    public static class ConfigServerPaths
    {
        public const string ConfigurationRootName = "\\EllavanAuditor";
        public const string ManagedObjectsRootName = "ManagedObjects";
        public const string CommonSettingsRootName = "CommonSettings";
        public const string CollectorsSettingsRootName = "CollectorsSettings";

        public const string CollectorsSettingsSigningAndSealing = "SigningAndSealing";
		public const string ManagedObjectTypeGuidAttribute = "TypeGUID";

        public const string AuditedSystemsRootName = "AuditedSystems";
        public const string ManagedObjectNameAttribute = "Name";
        /// <summary>
        /// AccountInfoName and ManagedObjectAccountInfoNode hold the same text, as do the two
        /// UserName and the two Password attributes; they are separate constants, so changing one
        /// leaves its twin as it is.
        /// </summary>
        public const string AccountInfoName = "AccountInfo";
        public const string AccountInfoUsernameAttribute = "UserName";
        public const string AccountInfoPasswordAttribute = "Password";

        public const string ManagedObjectAccountInfoNode = "AccountInfo";
        public const string ManagedObjectUseDefaultAccountAttribute = "DefaultAccount";
        public const string ManagedObjectUserNameAttribute = "UserName";
        public const string ManagedObjectPasswordAttribute = "Password";

		/// <summary>
		/// Attribute names read from the EmailNotifications node, kept as plain strings that must
		/// match the stored names exactly.
		/// </summary>
		public const string CommonSettingsEmailNotificationsName = "EmailNotifications";
		public const string CommonSettingsEmailNotificationsImplicitSslAttribute = "ImplicitSsl";
		public const string CommonSettingsEmailNotificationsPasswordAttribute = "Password";
		public const string CommonSettingsEmailNotificationsPortNumberAttribute = "PortNumber";
		public const string CommonSettingsEmailNotificationsSenderAddressAttribute = "SenderAddress";
		public const string CommonSettingsEmailNotificationsSmtpAuthenticationAttribute = "SmtpAuthentication";
		public const string CommonSettingsEmailNotificationsSmtpServerAttribute = "SmtpServer";
		public const string CommonSettingsEmailNotificationsSslAttribute = "Ssl";
		public const string CommonSettingsEmailNotificationsUserNameAttribute = "UserName";

        public const string LegacyASRootName = "\\LegacyAuditSystems";
        public const string ManagedObjectUpgradeInfoNode = "UpgradeInfo";
        public const string ManagedObjectUpgradeInfoAtlasNode = "Atlas";
    }

}
