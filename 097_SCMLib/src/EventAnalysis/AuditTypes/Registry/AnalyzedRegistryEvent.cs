/*
 * Turns a parsed registry audit event into zero or one ScEvent change. AnalyzeEvent picks the
 * object type and decides between Delete and Modify. ConvertToChange then builds the change with
 * its subject, path and value details, and rewrites known machine-root prefixes in the path to
 * "HKLM".
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Events.ObjectAccess.RegistryAccess;

namespace SCMLib.EventAnalysis.AuditTypes.Registry
{
    /// <summary>
    /// This is a base class for each events from eventlog.
    /// </summary>
    [Serializable]
    public class AnalyzedRegistryEvent : AnalyzedEventBase<RegistryEvent>
    {
        /// <summary>
        /// The keys match case-insensitively. Each key is a path prefix that is replaced by its
        /// value.
        /// </summary>
        static Dictionary<string, string> pathReplaceTable = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
        static AnalyzedRegistryEvent()
        {
            pathReplaceTable.Add( "HKEY_LOCAL_MACHINE", "HKLM" );
            pathReplaceTable.Add( "\\REGISTRY\\MACHINE", "HKLM" );
        }
        public AnalyzedRegistryEvent(RegistryEvent registryEvent)
            : base(registryEvent)
        {
        }

        /// <summary>
        /// A value change (4657) modifies the key; an access (4663) with the delete right deletes it,
        /// any other access modifies it.
        /// </summary>
        protected override void AnalyzeEvent()
        {
            ObjectTypeValue = SomeEvent.ObjectType;
            if (SomeEvent.EventId != 4657 && (SomeEvent.EffectiveMask & (int)Locales.LocalizableRegistryRights.Delete) != 0)
                ChangeTypeValue = DatabaseManagement.ChangeType.Delete;
            else
                ChangeTypeValue = DatabaseManagement.ChangeType.Modify;
        }

        public override string ObjectPath
        {
            get
            {
                return SomeEvent.ObjectName;
            }
        }
        /// <summary>
        /// For 4657, the base event must be a W2k8RegistryEvent, or the cast throws. The detail
        /// name joins the value name and type, so value "Run" of type "REG_SZ" gives
        /// "registryvalue: Run REG_SZ".
        /// </summary>
        public List<ScEvent> ConvertToChange()
        {
            List<ScEvent> resList = new List<ScEvent>();
            ScEvent res = new ScEvent();
            string subject = SomeEvent.Domain + "\\" + SomeEvent.User;
            res.WhoData.Add( new SubjectData( subject, SomeEvent.Time ) );
            res.ObjectPath = ObjectPath;
            res.ChangeType = ChangeTypeValue;
            res.ObjectType = ObjectTypeValue;
            if ( SomeEvent.EventId == 4657 )
            {
                W2k8RegistryEvent w2k8re = (W2k8RegistryEvent)SomeEvent.BaseEvent;
                // When the type is unchanged, both old and new values are recorded. When one side
                // is REG_NONE, only the other side's value is recorded. Any other type change adds
                // no detail, but the change is still returned.
                if ( w2k8re.OldValueType == w2k8re.NewValueType )
                {
                    PropertyChange pc = new PropertyChange();
                    pc.OldValue = w2k8re.OldValueString;
                    pc.NewValue = w2k8re.NewValueString;
                    pc.Name = string.Format( "registryvalue: {0} {1}", w2k8re.ValueName, w2k8re.OldValueType );
                    res.Details.Add( pc );
                }
                else if ( w2k8re.NewValueType == "REG_NONE" )
                {
                    DynamicPropertyChange pc = new DynamicPropertyChange();
                    pc.OldValue = w2k8re.OldValueString;
                    pc.Name = string.Format( "registryvalue: {0} {1}", w2k8re.ValueName, w2k8re.OldValueType );
                    res.Details.Add( pc );
                }
                else if ( w2k8re.OldValueType == "REG_NONE" )
                {
                    DynamicPropertyChange pc = new DynamicPropertyChange();
                    pc.NewValue = w2k8re.NewValueString;
                    pc.Name = string.Format( "registryvalue: {0} {1}", w2k8re.ValueName, w2k8re.NewValueType );
                    res.Details.Add( pc );
                }
                resList.Add( res );
            }
            else if ( SomeEvent.EventId == 4663
                    && ChangeTypeValue == DatabaseManagement.ChangeType.Modify && DetailsList.Count == 0 )
            {
            }
            else
            {
                // In every other case, all details from DetailsList are copied onto the single
                // change.
                foreach ( IScDetail det in DetailsList )
                {
                    res.Details.Add( det );
                }
                resList.Add( res );
            }
            // Rewrites the first matching prefix only, and skips null paths. For example,
            // "\REGISTRY\MACHINE\SOFTWARE\X" loses its 17-character prefix and becomes
            // "HKLM\SOFTWARE\X".
            foreach ( ScEvent item in resList )
            {
                if ( item.ObjectPath != null )
                {
                    foreach ( string key in pathReplaceTable.Keys )
                    {
                        if ( item.ObjectPath.StartsWith( key, StringComparison.OrdinalIgnoreCase ) )
                        {
                            item.ObjectPath = item.ObjectPath.Remove( 0, key.Length );
                            item.ObjectPath = pathReplaceTable[key] + item.ObjectPath;
                            break;
                        }
                    }
                }
            }
            return resList;
        }
    }
}
