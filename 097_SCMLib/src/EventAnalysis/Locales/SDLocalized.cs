using System;
using System.ComponentModel;
using System.Security.AccessControl;

using EllaVan.Parsers;

namespace SCMLib.EventAnalysis.Locales
{
    /// <summary>
    /// Security descriptor text for change records: access masks named by the rights type, audit
    /// flags through their localizer, and inheritance shown only when showInheritance is set.
    /// </summary>
    internal class SDLocalized : DefaultStringsFromResources
    {
        private readonly bool showInheritance;
        private readonly TypeConverter converter = TypeDescriptor.GetConverter(typeof(LocalizableAuditAceTypes));

        protected SDLocalized(Type rightsType, bool showInheritance)
            : base(rightsType)
        {
            this.showInheritance = showInheritance;
        }

        public override string AuditFlagsToString(AuditFlags flags)
        {
            return converter.ConvertToString((LocalizableAuditAceTypes)flags);
        }

        public override string DoNotPropagateFlag
        {
            get { return showInheritance ? base.DoNotPropagateFlag : string.Empty; }
        }

        public override string InheritanceFlagHeader
        {
            get { return showInheritance ? base.InheritanceFlagHeader : string.Empty; }
        }

        public override string InheritanceFlagsToString(AceFlags flags)
        {
            return showInheritance ? base.InheritanceFlagsToString(flags) : string.Empty;
        }
    }

    /// <summary>
    /// Descriptors of files and shares.
    /// </summary>
    internal class FileSDLocalized : SDLocalized
    {
        public FileSDLocalized(bool showInheritance)
            : base(typeof(FileSystemRights), showInheritance)
        {
        }
    }

    /// <summary>
    /// Descriptors of registry keys.
    /// </summary>
    internal class RegistrySDLocalized : SDLocalized
    {
        public RegistrySDLocalized(bool showInheritance)
            : base(typeof(LocalizableRegistryRights), showInheritance)
        {
        }
    }
}
