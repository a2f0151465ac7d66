/*
 * Turns event-log records from source "MsiInstaller" with IDs 11707 and 11724 into Application
 * changes and uses them to fill in who made matching changes in a supplied ExtChange collection.
 * Analyze builds an EventlogConveyer that groups the extra changes under the ByPathAndType
 * comparer. Each Write validates a record, wraps it in MsiEvent, which reads the PackageName
 * field, and lets AnalyzedEvent derive the program name and change type. It then converts the
 * result to an ScEvent and copies that event's WhoData into the grouped changes it matches. Write
 * sends nothing to the output stream, and Flush only forwards the flush.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.WMIObjects;
using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.Events;
using SCMLib.Streams.Util;

namespace SCMLib.EventAnalysis.AuditTypes.MsiInstaller
{
    /// <summary>
    /// This is a base class for each events from msiInstaller eventlog.
    /// </summary>
    [Serializable]
    partial class AnalyzedEvent : AnalyzedEventBase<MsiEvent>
    {
        public AnalyzedEvent(MsiEvent e) : base(e)
        {
        }

        /// <summary>
        /// Holds the program name after AnalyzeEvent has cut and trimmed it; ObjectPath reads it
        /// from here.
        /// </summary>
        protected string programName;

        /// <summary>
        /// Derives the program name and change type that ConvertToChange and ObjectPath read later,
        /// so it must run before either of them.
        /// </summary>
        protected override void AnalyzeEvent()
        {
            ObjectTypeValue = SCMLib.DatabaseManagement.ObjectTypes.Application;
            programName = SomeEvent.ProgramName;
            int i = programName.IndexOf( "Product: " );
            if ( i > 0 )
            {
                programName = programName.Remove( 0, i + 1 );
            }
            // Cuts the text where the removal suffix starts. For example, "Foo -- Removal
            // completed successfully." finds the suffix at index 3, and Substring gives "Foo".
            i = programName.IndexOf( " -- Removal completed successfully" );
            if ( i > 0 )
            {
                programName = programName.Substring( 0, i );
            }
            programName = programName.Trim();
            // Only 11707 maps to Add and 11724 to Remove. Any other ID leaves ChangeTypeValue as
            // it was.
            switch ( SomeEvent.EventId )
            {
                case 11707:
                    {
                        ChangeTypeValue = DatabaseManagement.ChangeType.Add;
                        break;
                    }
                case 11724:
                    {
                        ChangeTypeValue = DatabaseManagement.ChangeType.Remove;
                        break;
                    }
            }
        }
        /// <summary>
        /// Builds a single change with one WhoData entry, "Domain\User" stamped with the event
        /// time, plus the path and types set by AnalyzeEvent.
        /// </summary>
        public ScEvent ConvertToChange()
        {
            string subject;
            ScEvent result = new ScEvent();
            subject = SomeEvent.Domain + "\\" + SomeEvent.User;
            result.WhoData.Add( new SubjectData( subject, SomeEvent.Time ) );
            result.ObjectPath = ObjectPath;
            result.ChangeType = ChangeTypeValue;
            result.ObjectType = ObjectTypeValue;
            return result;
        }
        public override string ObjectPath
        {
            get
            {
                // The path is the object type followed by "://" and the program name.
                return String.Format( @"{0}://{1}", ObjectTypeValue, programName );
            }
        }
    }

    /// <summary>
    /// This class gets an EventParsedEvent instance and then gets the additional fields.
    /// </summary>
    class MsiEvent : ParsedEventBase
    {
        /// <summary>
        /// SetKeys fills this only for 11707 and 11724. Otherwise it stays empty and UpdateData
        /// reads nothing.
        /// </summary>
        protected string ProgramNameKey;

        string programName;

        /// <summary>
        /// UpdateData takes effect only if ProgramNameKey has been set before this point.
        /// </summary>
        public MsiEvent( ParsedEventBase pEvent )
            : base( pEvent )
        {
            UpdateData();
        }

        protected static EventValidator validator = new MsiEventValidator();
        public static EventValidator Validator
        {
            get { return validator; }
        }

        /// <summary>
        /// After reparsing a line, the program name is refreshed only for valid MSI events. For
        /// other events the previous name is kept.
        /// </summary>
        public override void SetLine( String Line )
        {
            base.SetLine( Line );

            if ( !Validator.IsValidEvent( EventId, EventSource ) )
            {
                return;
            }

            UpdateData();
        }

        protected override void SetKeys()
        {
            switch ( EventId )
            {
                case 11707:
                case 11724:
                    {
                        ProgramNameKey = @"PackageName";
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        public String ProgramName
        {
            get { return programName; }
            set { programName = value; }
        }

        /// <summary>
        /// Reads the raw program name from the parsed fields under ProgramNameKey and unescapes it.
        /// </summary>
        private void UpdateData()
        {
            if ( !string.IsNullOrEmpty( ProgramNameKey ) )
            {
                strParts.TryGetValue( ProgramNameKey, out programName );
                programName = Funcs.UnescapeString( programName );
            }
        }

        /// <summary>
        /// Clears any inherited entries first, so only IDs 11707 and 11724 from source
        /// "MsiInstaller" count as valid.
        /// </summary>
        private sealed class MsiEventValidator : EventValidator
        {
            public MsiEventValidator()
            {
                ValidEvents.Clear();
                foreach ( int eventId in new int[] { 11707, 11724 } )
                {
                    ValidEvents.Add( new QualifiedEvent( eventId, "MsiInstaller" ) );
                }
            }
        }
    }

    /// <summary>
    /// This is the event-viewer events reader.
    /// </summary>
    class MsiInstaller
    {
        /// <summary>
        /// Each call builds its own conveyer with its own index of the additional data.
        /// </summary>
        public IOutputConveyer<_ParsedEventBase> Analyze( IOutputConveyer<ExtChange> outstream, ICollection<ExtChange> additionalData)
        {
            return new EventlogConveyer( outstream, additionalData );
        }

        class EventlogConveyer : IOutputConveyer<_ParsedEventBase>
        {
            /// <summary>
            /// Groups the extra changes under keys compared by ByPathAndType, so a converted event
            /// finds every change that comparer treats as equal.
            /// </summary>
            private Dictionary<ScEvent, List<ExtChange>> AdditionalDataDictionary = new Dictionary<ScEvent, List<ExtChange>>(new ByPathAndType());
            private IOutputConveyer<ExtChange> outstream;
            /// <summary>
            /// Items whose Change keys are equal under the comparer share one list, in input order.
            /// </summary>
            public EventlogConveyer(IOutputConveyer<ExtChange> _outstream, ICollection<ExtChange> additionalData)
            {
                foreach ( var item in additionalData )
                {
                    List<ExtChange> changeList = null;
                    if ( !AdditionalDataDictionary.TryGetValue( item.Change, out changeList ) )
                    {
                        changeList = new List<ExtChange>();
                        AdditionalDataDictionary[item.Change] = changeList;
                    }
                    changeList.Add( item );
                }
                outstream = _outstream;
            }
            /// <summary>
            /// Items that are not ParsedEventBase, and events the MSI validator rejects, are
            /// dropped without any effect.
            /// </summary>
            public void Write( _ParsedEventBase item )
            {
                ParsedEventBase pEvent = item as ParsedEventBase;
                if ( pEvent == null )
                    return;

                MsiEvent temp;
                if ( MsiEvent.Validator.IsValidEvent( pEvent.EventId, pEvent.EventSource ) )
                {
                    temp = new MsiEvent( pEvent );
                }
                else
                {
                    return;
                }
                AnalyzedEvent analizingEvent = new AnalyzedEvent( temp );
                ScEvent outscevent = analizingEvent.ConvertToChange();

                List<ExtChange> comparableDataList;
                // If no extra change matches, an empty list is used, and the loop below does
                // nothing.
                if ( !AdditionalDataDictionary.TryGetValue( outscevent, out comparableDataList ) )
                {
                    comparableDataList = new List<ExtChange>();
                }


                // The set compares details by PropertiesNameComparer. It is refilled for each
                // extra change.
                HashSet20<IScDetail> details = new HashSet20<IScDetail>( new PropertiesNameComparer() );
                foreach ( ExtChange extrachange in comparableDataList )
                {
                    ScEvent comparableChange = extrachange.Change;
                    // For a Modify event that has details, the WhoData of an extra change is
                    // replaced only when one of its details is in the event's detail set. In every
                    // other case it is replaced without condition. Each SubjectData is cloned, so
                    // the changes never share subject objects.
                    if ( outscevent.ChangeType == ChangeType.Modify )
                    {
                        if ( outscevent.Details.Count > 0 )
                        {
                            details.Clear();
                            details.Put( outscevent.Details );

                            foreach ( IScDetail detail in comparableChange.Details )
                            {
                                if ( details.Contains( detail ) )
                                {
                                    comparableChange.WhoData.Clear();
                                    foreach ( var w in outscevent.WhoData )
                                    {
                                        comparableChange.WhoData.Add( (SubjectData)w.Clone() );
                                    }
                                }
                            }
                        }
                        else
                        {
                            comparableChange.WhoData.Clear();
                            foreach ( var w in outscevent.WhoData )
                            {
                                comparableChange.WhoData.Add( (SubjectData)w.Clone() );
                            }

                        }
                    }
                    else
                    {
                        comparableChange.WhoData.Clear();
                        foreach ( var w in outscevent.WhoData )
                        {
                            comparableChange.WhoData.Add( (SubjectData)w.Clone() );
                        }
                    }

                }
            }
            /// <summary>
            /// Only forwards the flush, because Write sends nothing to the output stream.
            /// </summary>
            public void Flush()
            {
                outstream.Flush();

            }
        }
    }
}
