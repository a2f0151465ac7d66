/*
 * Builds a serializable snapshot of the machine's volumes. Prospect walks each GUID volume from
 * VolumesHelper.GetGuidVolumes and resolves its device name through SeekForTarget. It then fills a
 * VolumeInfo with the link chain, with any drive letter whose chain ends at the same device, and
 * with the volume's mount points. Volumes whose name cannot be resolved are skipped. The finished
 * list goes into a VolumesMap, whose VolumesList getter never returns null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FSCRLib.VolumeManagement;

#region VolumesMap
namespace FSCRLib.VolumeManagement
{
    [Serializable]
    public class VolumesMap
    {
        private List<VolumeInfo> volumesList = new List<VolumeInfo>();    //Volume list

        public VolumesMap()
        {
        }

        /// <summary>
        /// Runs just before serialization and replaces the field with a shallow copy, so the
        /// serializer writes a List instance other than the one callers hold through VolumesList.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod (StreamingContext context)
        {
            if (volumesList != null)
                volumesList = new List<VolumeInfo>(volumesList);
        }

        #region Volume list
        public List<VolumeInfo> VolumesList
        {
            get
            {
                // Recreates an empty list when the field is null, for example after the setter was
                // given null.
                if(volumesList == null)
                    volumesList = new List<VolumeInfo>();
                return volumesList;
            }
            set
            {
                volumesList = value;
            }
        }
        #endregion
    }
}
#endregion

#region VolumesProspector
namespace FSCRLib.VolumeManagement
{
    //Classes
    public class VolumesProspector
    {
        public static VolumesMap Prospect()
        {
            string guidName = null;
            VolumeInfo volumeInfo = null;

            VolumesHelper helper;

            VolumesMap map = new VolumesMap();

            List<VolumeInfo> list = new List<VolumeInfo>();

            Tracer.TraceInfo (TraceLevel.DefaultLevel, "Prospecting volumes");

            helper = new VolumesHelper();

            // find all the GUID volumes and find the NT & Dos names for them
            foreach (string volumeName in helper.GetGuidVolumes())
            {
                guidName = volumeName;

                // Only names with the \\?\ prefix are processed; the prefix and trailing
                // backslashes are stripped below because GetSymLinkTarget rejects the prefix.
                if (!guidName.StartsWith(@"\\?\"))
                {
                    continue;
                }

                Tracer.TraceFormatInfo (TraceLevel.DefaultLevel, "  GUID name {0}", guidName);

                String guidNTname = guidName.Replace(@"\\?\", string.Empty).TrimEnd(new char[] { '\\' });

                String target;
                LinkedList<String> chain;
                Tracer.TraceInfo (TraceLevel.DefaultLevel, "  NT name:");
                target = helper.SeekForTarget(guidNTname,out chain);

                // target equals guidNTname when the first lookup in SeekForTarget failed, and such
                // a volume gets no VolumeInfo.
                if (string.IsNullOrEmpty(guidName) || string.Equals(target, guidNTname))
                {
                    Tracer.TraceFormatInfo (TraceLevel.DefaultLevel, "  volume {0} is suitable", guidName);
                    continue;
                }

                volumeInfo = new VolumeInfo();
                volumeInfo.DeviceName = target;
                volumeInfo.DeviceGuidName = guidName;

                volumeInfo.AddSymLinkRange(chain);

                // lets find what drive letter we have been assigned
                Tracer.TraceInfo ("  DOS name:");
                // Each drive letter is resolved the same way. A letter whose final target matches
                // the device name, ignoring case, adds its chain and becomes DriveLetter, and if
                // several letters match, the last one is kept; failures are traced and the next
                // letter is tried.
                foreach (string driveLetter in helper.GetLogicalDrives())
                {
                    try
                    {
                        string logicalPath = driveLetter + @":\";


                        LinkedList<String> dosChain;
                        string dosTarget = helper.SeekForTarget(logicalPath,out dosChain);

                        if (String.Equals(dosTarget,volumeInfo.DeviceName,StringComparison.OrdinalIgnoreCase))
                        {
                            //Adding a chain to the already found NT chain
                            volumeInfo.AddSymLinkRange(dosChain);
                            volumeInfo.DriveLetter = driveLetter + @":\";
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo (TraceLevel.DefaultLevel, "  ERROR {0}", ex);
                    }
                }


                Tracer.TraceInfo ("  MOUNT POINTS:");
                // Passes the untrimmed name from GetGuidVolumes, still carrying the \\?\ prefix,
                // to the mount point search.
                volumeInfo.AddMountPointRange(helper.DiscoverVolumeMountPoints(volumeInfo.DeviceGuidName));
                list.Add(volumeInfo);
            }

            map.VolumesList = list;
            Tracer.TraceInfo ("Volumes prospecting done");
            return map;
        }
    }
}
#endregion
