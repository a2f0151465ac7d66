/*
 * Produces removable-storage change records from device-driver events. Write keeps an event only
 * if the validator and the time filter accept it and its device ID has no USBSTOR prefix. It then
 * converts the event to an ScEvent and looks up stored ExtChanges whose Change equals it under the
 * ByPath comparer. Merge copies a device class and a rebuilt path from each stored change into the
 * new event. The event is written as a fresh ExtChange unless matches existed and none of them had
 * a known class GUID.
 */
using System;
using System.Collections.Generic;
using SCMLib.WMIObjects;
using SCMLib.Streams.Util;
using SCMLib.EventAnalysis.Filters;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes.RemovableStorages
{
	class RemovableStorages
	{
        #region Constants
        /// <summary>
        /// PnP ID prefixes that make IsSuitableDevice reject a device.
        /// </summary>
        static readonly List<string> DeviceInstallPnpIdPrefixes;
        /// <summary>
        /// Class GUIDs that count as a match in Merge, each mapped to the label written into the
        /// "Class" detail.
        /// </summary>
        static readonly Dictionary<Guid, string> DeviceInstallClassIds;

        static RemovableStorages()
        {
            DeviceInstallClassIds = new Dictionary<Guid, string>();
            DeviceInstallClassIds.Add(new Guid("25dbce51-6c8f-4a72-8a6d-b54c2b4fc835"), "Windows Portable Device (WPD)");
            DeviceInstallClassIds.Add(new Guid("eec5ad98-8080-425f-922a-dabf3de3f69a"), "Windows Portable Device (WPD)");
            DeviceInstallClassIds.Add(new Guid("88bae032-5a81-49f0-bc3d-a4ff138216d6"), "Windows Portable Device (WPD)");            
            DeviceInstallClassIds.Add(new Guid("53d29ef7-377c-4d14-864b-eb3a85769359"), "BthModem");
            DeviceInstallClassIds.Add(new Guid("4d36e978-e325-11ce-bfc1-08002be10318"), "HidUsb");
            DeviceInstallPnpIdPrefixes = new List<string>();
            DeviceInstallPnpIdPrefixes.Add("USBSTOR");
        }
        #endregion

		public SCMLib.Streams.Util.IOutputConveyer<_ParsedEventBase> Analyze(SCMLib.Streams.Util.IOutputConveyer<ExtChange> outputConveyer, SCMLib.EventAnalysis.Filters.EventTimeFilter filter, ICollection<ExtChange> extChanges)
		{
			return new OutputConveyer(outputConveyer, extChanges, filter);
		}
        /// <summary>
        /// Returns false when DeviceId starts with any listed prefix (ignoring case) and true
        /// otherwise, so devices with a USBSTOR prefix are skipped.
        /// </summary>
        private static bool IsSuitableDevice(DeviceEvent evt)
        {
            foreach (string prefix in DeviceInstallPnpIdPrefixes)
            {
                if(evt.DeviceId.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
        

        /// <summary>
        /// trg is the new event and src is the stored change. Reads InstanceId, FriendlyName,
        /// CompatibleIds and ClassGuid from src, adds a "Class" detail to trg when the GUID is in
        /// the table, and overwrites trg's paths each call, so with several stored changes the last
        /// one sets the path. The return value reflects the last ClassGuid seen.
        /// </summary>
        private static bool Merge(ScEvent trg, ScEvent src)
        {
            bool result = false;
            string instanceId = null;
            string friendlyName = null;
            string classId = null;
            string compatibleIds = null;
            foreach (IScDetail scd in src.Details)
            {
                PropertyNameValue pnv = scd as PropertyNameValue;
                if (pnv != null)
                {
                    if (pnv.Name == "InstanceId")
                    {
                        instanceId = pnv.Value;
                    }
                    else if (pnv.Name == "FriendlyName")
                    {
                        friendlyName = pnv.Value;
                    }
                    else if (pnv.Name == "CompatibleIds")
                    {
                        compatibleIds = pnv.Value;
                    }
                    else if (pnv.Name == "ClassGuid")
                    {
                        string result1;
                        result = DeviceInstallClassIds.TryGetValue(new Guid(pnv.Value), out result1);
                        if (result)
                        {
                            PropertyNameValue pnv1 = new PropertyNameValue();
                            pnv1.Name = "Class";
                            pnv1.Value = result1;
                            trg.Details.Add(pnv1);
                        }
                    }
                }
            }
            // Path parts come in the order compatibleIds, friendlyName, instanceId, skipping any
            // that give no token. Example: "USBSTOR\Disk;Gen", "Stick", null give "Gen\Stick" and
            // "Removable Storages\Gen\Stick".
            List<string> path = new List<string>();
            foreach (string identifier in new string[] { compatibleIds, friendlyName, instanceId })
            {
                string value;
                if (TryGetToken(identifier, out value))
                {
                    path.Add(value);
                }
            }
            trg.ObjectPathLocal = string.Join("\\", path.ToArray());
            trg.ObjectPath = string.Format("{0}\\{1}", AnalyzedEvent.ObjectPathPrefix, trg.ObjectPathLocal);
            return result;
        }

        /// <summary>
        /// Null or empty input gives false. A case-sensitive "USBSTOR\" prefix needs exactly one
        /// ';', and the text after it is returned: "USBSTOR\A;B" gives "B", while "USBSTOR\A;B;C"
        /// gives false. Any other string is returned whole.
        /// </summary>
        private static bool TryGetToken(string str, out string token)
        {
            token = null;
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            if (str.StartsWith(@"USBSTOR\"))
            {
                string[] _str = str.Split(new char[]{';'});
                if (_str.Length == 2)
                {
                    token = _str[1];
                    return true;
                }
            }
            else
            {
                token = str;
                return true;
            }            
            return false;
        }

        #region OutputConveyer
        sealed class OutputConveyer : IOutputConveyer<_ParsedEventBase>
        {
            readonly IOutputConveyer<ExtChange> _outputConveyer;
            readonly SCMLib.EventAnalysis.Filters.EventTimeFilter _filter;
            /// <summary>
            /// Keys are compared with the ByPath comparer rather than by reference, so a new
            /// ScEvent can find the stored changes it corresponds to.
            /// </summary>
            readonly Dictionary<ScEvent, List<ExtChange>> changesMap = new Dictionary<ScEvent, List<ExtChange>>(new ByPath());
            public OutputConveyer(IOutputConveyer<ExtChange> outputConveyer, ICollection<ExtChange> extChanges, EventTimeFilter filter)
            {
                // Stored changes whose Change compares equal under ByPath are grouped under one
                // key.
                foreach(ExtChange extChange in extChanges)
                {
                    List<ExtChange> extChangelist = null;
                    if (!changesMap.TryGetValue(extChange.Change, out extChangelist))
                    {
                        extChangelist = new List<ExtChange>();
                        changesMap[extChange.Change] = extChangelist;
                    }
                    extChangelist.Add(extChange);
                }
                _outputConveyer = outputConveyer;

                _filter = filter;
            }
            #region IOutputConveyer<_ParsedEventBase> Members

            public void Flush()
            {
                _outputConveyer.Flush();
            }

            public void Write(_ParsedEventBase item)
            {
                XmlEventBase evt = item as XmlEventBase;
                if (evt == null)
                {
                    return;
                }
                DeviceEvent de;
                if (DeviceEvent.Validator.IsValidEvent(evt.EventId, evt.EventSource) && _filter.Filter(evt))
                {                    
                    de = new DeviceEvent(evt);                                        
                }
                else
                {
                    return;
                }
                
                if (!IsSuitableDevice(de)) return;
                
                AnalyzedEvent re = new AnalyzedEvent(de);

                ScEvent scEvent = re.ConvertToChange();

                bool found = false;
                
                List<ExtChange> extChanges;
				// With no stored match, found is set so the event is still reported. When matches
				// exist, it is reported only if at least one Merge finds a known class GUID.
				if (!changesMap.TryGetValue(scEvent, out extChanges))
				{
					extChanges = new List<ExtChange>();
					found = true;	//as usual
				}
                foreach (ExtChange extChange in extChanges)
                {
                    ScEvent _to = extChange.Change;
                    found |= Merge(scEvent, _to);
                }

                if(!found)
                {
                    return;
                }

				// The new ExtChange carries the fresh ScEvent with the RemovableStorage report
				// flag cast to the audit type.
				ExtChange fake = new ExtChange()
				{
					Change = scEvent,
					Audit = (SCMLib.TaskInfo.Version3.AuditType)SCMLib.TaskInfo.Version3.ReportFlags.RemovableStorage
				};
				_outputConveyer.Write(fake);
            }

            #endregion
        }
        #endregion
    }
}
