/*
 * Converts file share audit events into change details for a share object named \\server\cifs\
 * with its share name. The constructor prepares a WMIParser and that object, then runs
 * AnalyzeEvent, which picks properties by event ID and sends each PropertyChange through
 * BuildScEvent and WMIChangeBuilder.ProcessChanges. BuildChange keeps the changed ones as details.
 * BuildScEvent also records the object path, local path and object type of the last processed
 * change, and ConvertToChange copies them into the final ScEvent with the subject.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters;
using SCMLib.WMIObjects;
using System.Security.AccessControl;
using EllaVan.Parsers;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.AuditTypes.FileShares
{
    [Serializable]
    class AnalyzedEvent : AnalyzedEventBase<FileShareEvent>
    {
        private IIdentityTranslator translator;
        
        private SddlParser parser;

        private string serverName;

        private WMIObject fullObj;

        private WMIParser wp;

        /// <summary>
        /// AnalyzeEvent must come last, after wp and fullObj exist, because BuildScEvent reads
        /// both.
        /// </summary>
        public AnalyzedEvent(FileShareEvent parsed, IIdentityTranslator t, SddlParser p, string server): base(parsed)
        {
            translator = t;
            parser = p;
            serverName = server;

            wp = new WMIParser(t, Funcs.GetVersion());

            fullObj = new WMIObject(@"\\" + server + @"\cifs\");
            fullObj.AddProperty(new WMIObjectProperty("ShareName", SomeEvent.ShareName));
            fullObj.AddProperty(new WMIObjectProperty("server", server));

            AnalyzeEvent();
        }

        private string objectPathUi;
        private string objectPath;

	    public override string ObjectPath
	    {
		    get { return objectPath; }
	    }

        protected override void AnalyzeEvent()
        {
            // Does nothing until the constructor has assigned wp.
            if (wp == null)
            {
                return;
            }

            // 5142 adds a share with its new LocalPath, 5144 removes one with its old LocalPath,
            // and 5143 compares Remark, MaxUses, Permissions and ShareFlags one by one.
            if (SomeEvent.EventId == 5142)
            {
                ChangeTypeValue = ChangeType.Added;
                PropertyChange pc = new PropertyChange() { Name = "LocalPath", NewValue = SomeEvent.LocalPath };
                BuildChange(BuildScEvent(pc), false);
            }
            else if (SomeEvent.EventId == 5144)
            {
                ChangeTypeValue = ChangeType.Removed;
                PropertyChange pc = new PropertyChange() { Name = "LocalPath", OldValue = SomeEvent.LocalPath };
                BuildChange(BuildScEvent(pc), false);
            }
            else if (SomeEvent.EventId == 5143)
            {
                ChangeTypeValue = ChangeType.Modified;

                PropertyChange pc = new PropertyChange() { Name = "Remark" };
                pc.OldValue = SomeEvent.OldRemark;
                pc.NewValue = SomeEvent.NewRemark;
                BuildChange(BuildScEvent(pc), false);

                pc = new PropertyChange() { Name = "MaxUses" };
                pc.OldValue = Funcs.EscapeString(SomeEvent.OldMaxUsers.ToString(CultureInfo.InvariantCulture));
                pc.NewValue = Funcs.EscapeString(SomeEvent.NewMaxUsers.ToString(CultureInfo.InvariantCulture));
                BuildChange(BuildScEvent(pc), false);

                {
                    var mpc = new PropertyMultipleChange() { Name = "Permissions" };
                    try
                    {
                        string oldPerm = SomeEvent.OldSDString;
                        string newPerm = SomeEvent.NewSDString;
                        // With a parser, SID strings in both descriptors are replaced first; if
                        // either replacement fails, the catch below takes over.
                        if (parser != null)
                        {
                            if (!parser.TryReplaceSidStrings(SomeEvent.OldSDString, out oldPerm)
                                || !parser.TryReplaceSidStrings(SomeEvent.NewSDString, out newPerm))
                            {
                                throw new ArgumentException();
                            }
                        }

                        mpc.OldValue = Funcs.EscapeString(GetSdValue(oldPerm));
                        mpc.NewValue = Funcs.EscapeString(GetSdValue(newPerm));
                        BuildChange(BuildScEvent(mpc), false);
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including invalid SDDL in GetSdValue, is traced, and a
                        // Permissions detail with null values is still added by passing always as
                        // true.
                        Tracer.TraceFormatInfo("SDDL: {0} : {1} error: {2}", SomeEvent.OldSDString, SomeEvent.NewSDString, ex);
                        mpc.OldValue = null;
                        mpc.NewValue = null;
                        BuildChange(BuildScEvent(mpc), true);
                    }
                }

                pc = new PropertyChange() { Name = "ShareFlags" };
                pc.OldValue = Funcs.EscapeString(SomeEvent.OldShareFlags.ToString(CultureInfo.InvariantCulture));
                pc.NewValue = Funcs.EscapeString(SomeEvent.NewShareFlags.ToString(CultureInfo.InvariantCulture));
                BuildChange(BuildScEvent(pc), false);
            }
        }

        /// <summary>
        /// Parses the SDDL text into a RawSecurityDescriptor, writes its binary form and returns it
        /// as a hex string, so old and new permissions are compared by their binary encoding.
        /// </summary>
        private string GetSdValue(string sddl)
        {
            byte[] bytes;
            var rsdSdl = new RawSecurityDescriptor(sddl);

            bytes = new byte[rsdSdl.BinaryLength];
            rsdSdl.GetBinaryForm(bytes, 0);

            string result = new System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary(bytes).ToString();

            return result;
        }

        /// <summary>
        /// Enumerating events is what runs the BuildScEvent iterator and its side effects. A detail
        /// is added when always is true or its old and new values differ by !=, so unchanged
        /// properties are dropped.
        /// </summary>
        private void BuildChange(IEnumerable<ScEvent> events, bool always)
        {
            foreach (var list in events)
            {
                foreach (PropertyChange pc in list.Details)
                {
                    if (always || pc.OldValue != pc.NewValue)
                    {
                        AddDetails(pc);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy iterator: nothing below runs until BuildChange enumerates it. Results whose rule
        /// flags are explicitly false are skipped; every other result overwrites objectPath,
        /// objectPathUi and ObjectTypeValue, so the last one yielded wins.
        /// </summary>
        private IEnumerable<ScEvent> BuildScEvent(IScDetail detail)
        {
            var scEvent = new ScEvent();
            scEvent.ObjectPath = fullObj.GetStrFullName();

            scEvent.Details.Add(detail);

            var change = new ExtChange();
            change.Change = scEvent;

            foreach (var extChange in WMIChangeBuilder.ProcessChanges(wp, change, fullObj, null))
            {
                if (extChange.Rule != null && extChange.Rule.flags != null && !(bool)extChange.Rule.flags)
                {
                    continue;
                }

                objectPath = extChange.Change.ObjectPath;
                objectPathUi = extChange.Change.ObjectPathLocal;
                ObjectTypeValue = extChange.Change.ObjectType;
                yield return extChange.Change;
            }
        }

        /// <summary>
        /// ObjectPath and ObjectPathLocal come from the last change processed in BuildScEvent, so
        /// they are set only after AnalyzeEvent has produced at least one.
        /// </summary>
        public ScEvent ConvertToChange()
        {
            var res = new ScEvent();
            var subj = new SubjectData(SomeEvent.Domain + @"\" + SomeEvent.User, SomeEvent.Time);
            
            res.WhoData.Add(subj);
            res.ObjectPath = ObjectPath;

            res.ObjectPathLocal = objectPathUi;
            res.ChangeType = ChangeTypeValue;
            res.ObjectType = ObjectTypeValue;

            foreach (var detail in DetailsList)
            {
                res.Details.Add(detail);
            }

            return res;
        }
    }
}
