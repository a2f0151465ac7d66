/*
 * Holds serializable descriptions of disk volumes. Each VolumeInfo carries a device name, GUID
 * name, drive letter, symbolic links and mount points, and VolumesMap keeps a collection of them.
 * A volume's identity is its device name, compared case-insensitively, and the lists are handed
 * out directly for callers to fill.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FSCRLib.ServerSessions.Version1.VolumeManagement
{
    [Serializable]
    public class VolumeInfo
    {
        private string deviceName;
        private string deviceGuidName;
        private string driveLetter;
        /// <summary>
        /// Exposed by reference through SymLinks with no setter, so callers add links to this same
        /// list.
        /// </summary>
        private List<string> symLinks = new List<string>();
        private List<FSCRLib.VolumeManagement.MountPointData> mountPoints = new List<FSCRLib.VolumeManagement.MountPointData>();

        public VolumeInfo()
        {}

        public string DeviceName
        {
            get{ return deviceName; }
            set{ deviceName = value; }
        }

        public string DeviceGuidName
        {
            get{ return deviceGuidName; }
            set{ deviceGuidName = value; }
        }

        public string DriveLetter
        {
            get{ return driveLetter; }
            set{ driveLetter = value; }
        }

        public List<string> SymLinks
        {
            get
            {
                return symLinks;
            }
        }

        public List<FSCRLib.VolumeManagement.MountPointData> MountPoints
        {
            get
            {
                return mountPoints;
            }
        }


        /// <summary>
        /// Uses MountPointData's own Equals through Contains; returns false and leaves the list
        /// unchanged when an equal entry already exists.
        /// </summary>
        public bool AddMountPoint(FSCRLib.VolumeManagement.MountPointData mpd)
        {
            if (!mountPoints.Contains(mpd))
            {
                mountPoints.Add(mpd);
                return true;
            }
            else
                return false;
        }

        public override bool Equals(object obj)
        {
            VolumeInfo temp = obj as VolumeInfo;
            if (temp == null)
                return false;
            // Only deviceName decides equality, so two volumes whose names differ only in letter
            // case are equal even if their other fields differ.
            return string.Equals(deviceName, temp.deviceName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Uses the same ordinal case-insensitive rule as Equals, so equal volumes always hash
            // alike.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(deviceName);
        }
    }

    [Serializable]
    public class VolumesMap
    {
        private Collection<VolumeInfo> volumesList = new Collection<VolumeInfo>();

        public VolumesMap()
        {}

        public Collection<VolumeInfo> VolumesList
        {
            get
            {
                // Recreates the collection when the field is null, so the getter never returns
                // null.
                if (volumesList == null)
                    volumesList = new Collection<VolumeInfo>();
                return this.volumesList;
            }
        }
    }
}
