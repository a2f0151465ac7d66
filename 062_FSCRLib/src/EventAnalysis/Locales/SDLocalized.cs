/*
 * Supplies localized strings for rendering security descriptors, with LocalizableFileRights passed
 * to the base class. ACE types collapse to allowed or denied labels, and audit ACE types give
 * empty text. Audit flags are formatted through the converter that TypeDescriptor reports for
 * LocalizableAuditAceTypes. The owner, permissions and audit titles are always empty. Inheritance
 * texts appear only when isFile is true and are empty otherwise.
 */
using System.ComponentModel;

using FSCRLib.Properties;

using EllaVan.Parsers;

using Ellavan.Utils;

namespace FSCRLib.EventAnalysis.Locales
{
    class SDLocalized : DefaultStringsFromResources
    {
        bool isFile;

        /// <summary>
        /// This is whatever converter TypeDescriptor reports for that type; it is fetched once per
        /// instance.
        /// </summary>
        TypeConverter converter = TypeDescriptor.GetConverter(typeof(LocalizableAuditAceTypes));
        public SDLocalized(bool isFile)
            : base(typeof(LocalizableFileRights))
        {
            this.isFile = isFile;
        }

        /// <summary>
        /// Compound, object and callback variants share the plain allowed or denied label. Every
        /// audit variant returns an empty string. Any other type falls back to its enum name, for
        /// example "SystemAlarm".
        /// </summary>
        public override string AceTypeToString(System.Security.AccessControl.AceType aceType)
        {
            switch (aceType)
            {
                case System.Security.AccessControl.AceType.AccessAllowed:
                case System.Security.AccessControl.AceType.AccessAllowedCompound:
                case System.Security.AccessControl.AceType.AccessAllowedObject:
                case System.Security.AccessControl.AceType.AccessAllowedCallback:
                case System.Security.AccessControl.AceType.AccessAllowedCallbackObject:
                    return FileResources.AceType.AccessAllowed;
                case System.Security.AccessControl.AceType.AccessDenied:
                case System.Security.AccessControl.AceType.AccessDeniedObject:
                case System.Security.AccessControl.AceType.AccessDeniedCallback:
                case System.Security.AccessControl.AceType.AccessDeniedCallbackObject:
                    return FileResources.AceType.AccessDenied;
                case System.Security.AccessControl.AceType.SystemAudit:
                case System.Security.AccessControl.AceType.SystemAuditObject:
                case System.Security.AccessControl.AceType.SystemAuditCallback:
                case System.Security.AccessControl.AceType.SystemAuditCallbackObject:
                    return "";
                default:
                    return aceType.ToString();
            }
        }

        public override string AuditFlagsToString(System.Security.AccessControl.AuditFlags flags)
        {
            // The AuditFlags value is handed to the converter unchanged, so its bits are read
            // against that converter's enum.
            return converter.ConvertToString(flags);
        }

        public override string OwnerTitle
        {
            get { return string.Empty; }
        }

        public override string PermissionsTitle
        {
            get { return string.Empty; }
        }

        public override string AuditTitle
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Shows the base text only when isFile is true.
        /// </summary>
        public override string DoNotPropagateFlag
        {
            get
            {
                if (isFile)
                    return base.DoNotPropagateFlag;
                else
                    return string.Empty;
            }
        }

        public override string InheritanceFlagHeader
        {
            get
            {
                if (isFile)
                    return base.InheritanceFlagHeader;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only the inheritance bits are read; all text is empty when isFile is false.
        /// </summary>
        public override string InheritanceFlagsToString(System.Security.AccessControl.AceFlags flags)
        {
            if (!this.isFile)
                return string.Empty;

            // With InheritOnly the ACE does not apply to the object itself, so the texts leave out
            // "this folder". Both inherit bits together are tested first so they do not fall into
            // the single-bit cases. Example: InheritOnly|ContainerInherit gives SubfoldersOnly.
            if ((flags & System.Security.AccessControl.AceFlags.InheritOnly) > 0)
            {
                if ((flags & System.Security.AccessControl.AceFlags.ContainerInherit) > 0 && (flags & System.Security.AccessControl.AceFlags.ObjectInherit) > 0)
                    return FileResources.AceInheritance.SubfoldersAndFilesOnly;

                if ((flags & System.Security.AccessControl.AceFlags.ContainerInherit) > 0)
                    return FileResources.AceInheritance.SubfoldersOnly;

                if ((flags & System.Security.AccessControl.AceFlags.ObjectInherit) > 0)
                    return FileResources.AceInheritance.FilesOnly;

                return FileResources.AceInheritance.None;
            }

            // Without InheritOnly, ContainerInherit|ObjectInherit gives
            // ThisFolderSubfoldersAndFiles, and no inherit bits gives ThisFolderOnly.
            if ((flags & System.Security.AccessControl.AceFlags.ContainerInherit) > 0 && (flags & System.Security.AccessControl.AceFlags.ObjectInherit) > 0)
                return FileResources.AceInheritance.ThisFolderSubfoldersAndFiles;

            if ((flags & System.Security.AccessControl.AceFlags.ContainerInherit) > 0)
                return FileResources.AceInheritance.ThisFolderAndSubfolders;

            if ((flags & System.Security.AccessControl.AceFlags.ObjectInherit) > 0)
                return FileResources.AceInheritance.ThisFolderAndFiles;

            return FileResources.AceInheritance.ThisFolderOnly; 
        }
    }
}
