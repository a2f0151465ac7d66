/*
 * Rewrites NetApp C-mode file events so their object names become backslash paths under a volume's
 * first symbolic link. CreateFilterCore indexes the volumes of the VolumesMap by a dataset id and
 * by device name. Mangle marks each event closed at its own time and rewrites ObjectName, and
 * MovedObjectName for move events. The volume is found either by the event's volume DSID or by the
 * volume name at the start of the path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using FSCRLib.VolumeManagement;

using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis
{
    class NetAppCModeFilter : AlteringFilter<FileEvent>
    {
        private VolumesMap m_VolumesMap;

        public NetAppCModeFilter(VolumesMap m)
        {
            m_VolumesMap = m ;
        }

        protected override IFilterCore CreateFilterCore()
        {
            // A null map or null volume list gives an empty core, in which every lookup fails and
            // names stay unchanged.
            var volumes  = new List<VolumeInfo>();
            if (m_VolumesMap != null){
                if (m_VolumesMap.VolumesList != null){
                    volumes.AddRange(m_VolumesMap.VolumesList);
                }
            }

            return new FilterCore(volumes);
        }

        private sealed class FilterCore : IFilterCore
        {
            private Dictionary<long, string> dataSetIdToPath = new Dictionary<long, string>();
            private Dictionary<string, string> volumeNameToPath = new Dictionary<string, string>();

            /// <summary>
            /// Indexes junction paths by dataset id and by volume name. A later volume with the
            /// same id or name overwrites the earlier entry.
            /// </summary>
            public FilterCore(ICollection<NaVolumeIdAttributes> volumes)
            {
                foreach (NaVolumeIdAttributes v in volumes)
                {
                    if (v.DataSetId.HasValue)
                    {
                        dataSetIdToPath[v.DataSetId.Value] = v.JunctionPath;
                    }
                    if (v.Name != null)
                    {
                        volumeNameToPath[v.Name] = v.JunctionPath;
                    }
                }
            }

            public FilterCore(ICollection<VolumeInfo> volumes)
            {
                foreach (VolumeInfo v in volumes)
                {
                    // Volumes without a symbolic link are skipped entirely, so neither their id
                    // nor their name can be resolved.
                    if (v.SymLinks.Count!=0)
                    {
                        string sMountPoint = v.SymLinks[0];
                        long  dataSetId;
                        // The device GUID name is parsed as bare hex, so "1A" gives 26. Text that
                        // does not parse adds no id entry, but the name entry is still added.
                        if( long.TryParse(v.DeviceGuidName, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out dataSetId) ) {
                            dataSetIdToPath[dataSetId] = sMountPoint;
                        }
                        if (v.DeviceName!=null){
                            volumeNameToPath[v.DeviceName] = sMountPoint;
                        }
                    }
                }
            }


            public bool Mangle(ref FileEvent item)
            {
                // Each event is treated as closed at the moment it occurred.
                item.Closed = item.Time;
                var naEvent = item.BaseEvent as NetAppCModeOaEvent;
                // Only events whose base event is a NetAppCModeOaEvent are accepted; any other
                // base event throws ArgumentException.
                if (naEvent == null)
                    throw new ArgumentException();


                item.ObjectName = MangleName(item.ObjectName, naEvent.VolumeDSid);

                var moveEvent = item as MoveFileEvent;
                if (moveEvent != null)
                {
                    moveEvent.MovedObjectName = MangleName(moveEvent.MovedObjectName, naEvent.VolumeDSid);
                }

                // Every accepted event returns true after its names have been rewritten in place.
                return true;
            }

            private string MangleName(string name, long volumeId)
            {
                string newName = name;
                if (string.IsNullOrEmpty(name))
                    return newName;
                // The position of the marker string picks the case. At 0 the volume comes from the
                // DSID; beyond 3 the name before the marker is the volume name; at 1 to 3, or when
                // absent, the name is returned unchanged.
                int index = name.IndexOf( v.mv( 912366081));
                if (index == 0)
                {
                    string path;
                    if (dataSetIdToPath.TryGetValue(volumeId, out path))
                        newName = Funcs.Combine('/', v.mv( 912360589), path, name).Replace('/', '\\');
                    else
                    {
                        // On a missed lookup the name is kept as is, and the name and volume id
                        // are traced at Level50.
                        Tracer.TraceFormatInfo(TraceLevel.Level50, v.mv( 912362953), name, volumeId);
                    }
                }
                else if (index > 3)
                {
                    // With the marker at index 7, this is Substring(1, 4), the four characters
                    // after position 0.
                    string volumeName = name.Substring(1, index - 3); // drops leading '/' and trailing ':/'
                    string path;
                    if (volumeNameToPath.TryGetValue(volumeName, out path))
                        newName = Funcs.Combine('/', v.mv( 912360589), path, name.Substring(index)).Replace('/', '\\');
                    else
                    {
                        Tracer.TraceFormatInfo(TraceLevel.Level50,v.mv( 912362953), name, volumeId);
                    }
                }
                return newName;
            }
        }
    }
}
