/*
 * Flag enums for audit outcomes and registry access rights. Each enum is tied through
 * TypeConverter to a localizer class that converts its values for display.
 */
using System;
using System.ComponentModel; 
using System.Resources;
using SCMLib.WMIObjects;


namespace SCMLib.EventAnalysis.Locales
{
    [Flags, TypeConverter(typeof(AuditAceTypeLocalizer))]
    public enum LocalizableAuditAceTypes
    {
        None = 0,
        Success = 0x1,
        Failure = 0x2,
    }

    [Flags, TypeConverter(typeof(RegistryRightsLocalizer))]
    public enum LocalizableRegistryRights
    {
        KeyQueryValue = 0x1,
        KeySetValue = 0x2,
        KeyCreateSubKey = 0x4,
        KeyEnumerateSubKeys = 0x8,
        KeyNotify = 0x10,
        KeyCreateLink = 0x20,
        Delete = 0x00010000,
        ReadControl = 0x00020000,
        WriteDac = 0x00040000,
        WriteOwner = 0x00080000,
        Synchronize = 0x00100000,
        AccessSystemSecurity = 0x01000000,
        /// <summary>
        /// The unchecked cast is needed because 0x80000000 exceeds int.MaxValue, so this member is
        /// stored as -2147483648.
        /// </summary>
        GenericRead = unchecked((int) 0x80000000),
        GenericWrite = 0x40000000,
        GenericExecute = 0x20000000,
        GenericAll = 0x10000000,
    }
}
