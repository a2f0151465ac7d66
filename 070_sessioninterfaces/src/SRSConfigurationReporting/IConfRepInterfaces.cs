using System;
using System.Collections.Generic;
using PrivaLio.DataBase;

namespace sessioninterfaces.SRSConfigurationReporting
{
    /// <summary>
    /// A configuration-reporting session, known by its date.
    /// </summary>
    public interface IConfRepSession
    {
        DateTime SessionDate { get; set; }
    }

    public interface IConfRepObjectType
    {
        string ObjectTypeName { get; set; }
    }

    public interface IConfRepObjectProperty
    {
        string ObjectOriginalPropertyName { get; set; }
        string ObjectPropertyName { get; set; }
    }

    /// <summary>
    /// An object row: the session it was seen in and its type, name, GUID, path and SID.
    /// </summary>
    public interface IConfRepObject
    {
        IConfRepSession Session { get; set; }
        string ObjectType { get; set; }
        string ObjectName { get; set; }
        string ObjectGUID { get; set; }
        string ObjectPath { get; set; }
        string ObjectSid { get; set; }
    }

    public interface IConfRepComputerObject : IConfRepObject
    {
        string ComputerName { get; set; }
    }

    /// <summary>
    /// One property value of an object, with the value it had before.
    /// </summary>
    public interface IConfRepPropertyValue
    {
        IConfRepSession Session { get; set; }
        IConfRepObjectType ObjectType { get; set; }
        IConfRepObjectProperty ObjectProperty { get; set; }
        string ObjectGUID { get; set; }
        string Value { get; set; }
        string BeforeValue { get; set; }
    }

    public interface IConfRepObjectPropertyValue
    {
        IConfRepObjectProperty ObjectProperty { get; set; }
        string Value { get; set; }
        string BeforeValue { get; set; }
    }

    public enum ConfRepSecurityEntryType
    {
        Allowed,
        SuccessAudited,
        FailureAudited,
        SID,
        AuditSuccess = SuccessAudited,
        AuditFailure = FailureAudited
    }

    public enum ConfRepSecurityNameType
    {
        UnKnown,
        User,
        Group
    }

    public interface IConfRepSecurityEntry
    {
        int PropertyFlagValue { get; set; }
        Guid ObjectGUID { get; set; }
        string SID { get; set; }
        ConfRepSecurityEntryType Type { get; set; }
        bool Calculated { get; set; }
    }

    public interface IConfRepSecurityName
    {
        string Name { get; set; }
        string SID { get; set; }
        ConfRepSecurityNameType Type { get; set; }
    }

    public interface IConfRepSecurityValue
    {
        bool Inherited { get; set; }
        string BaseACL { get; set; }
        List<IConfRepSecurityEntry> SecurityEntries { get; set; }
    }

    /// <summary>
    /// An object with all its property values and its DACL and SACL.
    /// </summary>
    public interface IConfRepObjectValue
    {
        IConfRepObject ConfRepObject { get; set; }
        List<IConfRepObjectPropertyValue> PropertyValues { get; set; }
        IConfRepSecurityValue DACLValue { get; set; }
        IConfRepSecurityValue SACLValue { get; set; }
    }

    public interface IConfRepChanges
    {
        ChangeType ObjectChangeType { get; set; }
        IConfRepPropertyValue Value { get; set; }
    }

    public interface IConfRepObjectChanges
    {
        ChangeType ObjectChangeType { get; set; }
        IConfRepObjectValue Value { get; set; }
    }

    public interface IConfRepGPOProperties
    {
    }

    public interface IConfRepGPOFolder
    {
    }

    public interface IConfRepGPOObject
    {
    }

    /// <summary>
    /// Writes sessions, snapshots and changes of one managed object to the reporting database.
    /// Nothing calls through these GPO and workflow contracts, so they carry no members.
    /// </summary>
    public interface IConfRepGeneralWorkflow
    {
    }

    /// <summary>
    /// Opens a database connection.
    /// </summary>
    public interface IOpenConnectionOperation
    {
        void Open();
    }
}

namespace sessioninterfaces.SRSConfigurationReporting.TemeoutManagement
{
    /// <summary>
    /// Timeouts for database connections and operations.
    /// </summary>
    public interface IDatabaseTimeout
    {
        int ConnectionTimeout { get; }
        int OperationTimeout { get; }
    }
}
