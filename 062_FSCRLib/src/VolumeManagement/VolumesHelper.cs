/*
 * Enumerates Windows volumes and resolves their names through the VolumeManagement wrappers: GUID
 * volume names, DOS device link targets, mount points and drive letters. GetSymLinkTarget is the
 * single lookup step. SeekForTarget repeats it until a lookup throws, recording each visited name
 * in GLOBALROOT form, and the two Convert methods add the prefixes it needs. The enumeration
 * methods share one pattern: a find-first call, then a do/while over find-next that reuses one
 * 65535-character StringBuilder, then closing the search handle. The class holds no state beyond
 * its constants, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using FSCRLib.Properties;

namespace FSCRLib.VolumeManagement
{
    public class VolumesHelper
    {
        /// <summary>
        /// GUID volume names carry this prefix, and GetSymLinkTarget and IsSymLink reject names
        /// that still start with it.
        /// </summary>
        public const string PREFIX = @"\\?\";
        public const string GLOBALROOT = @"GLOBALROOT";
        public const string GLOBAL = @"GLOBAL";

        /// <summary>
        /// Returns each volume name from the FindFirstVolume/FindNextVolume search in enumeration
        /// order, and throws Win32Exception with the last error when the first call yields an
        /// invalid handle.
        /// </summary>
        public List<String> GetGuidVolumes()
        {
            List<String> retVal = new List<string>();
            StringBuilder sbVolume = new StringBuilder(65535);

            SafeHandle findHandle = VolumeManagement.FindFirstVolume(sbVolume, (uint)sbVolume.Capacity);

            if (findHandle.IsInvalid)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            do
            {
                // The first name comes from FindFirstVolume, so it is added before the first
                // FindNextVolume call; the loop ends when FindNextVolume returns false.
                retVal.Add(sbVolume.ToString());

            } while (VolumeManagement.FindNextVolume(findHandle.DangerousGetHandle(),
                                                  sbVolume, (uint)sbVolume.Capacity));

            int lastError = Marshal.GetLastWin32Error();
            VolumeManagement.FindVolumeClose(findHandle.DangerousGetHandle());

            return retVal;
        }

        /// <summary>
        /// Returns the target that QueryDosDevice reports for a name given without the \\?\ prefix;
        /// a lookup failure becomes a Win32Exception, which SeekForTarget relies on to stop walking
        /// a chain.
        /// </summary>
        public String GetSymLinkTarget(String symLink)
        {
            if (symLink.StartsWith(PREFIX))
            {
                throw new ArgumentException(String.Format(Resources.RemoveFromTheBeginning,PREFIX,symLink));
            }
            if (symLink.EndsWith(@""+Path.PathSeparator))
            {
                throw new ArgumentException(String.Format(Resources.RemoveFromTheEnd,Path.PathSeparator,symLink));
            }

            StringBuilder targetPath = new StringBuilder(65535);

            if (VolumeManagement.QueryDosDevice(symLink, targetPath, targetPath.Capacity) == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return targetPath.ToString();
        }

        public bool IsSymLink(String symLink)
        {
            if (symLink.StartsWith(PREFIX))
            {
                throw new ArgumentException(String.Format(Resources.RemoveFromTheBeginning,PREFIX,symLink));
            }

            // Unlike GetSymLinkTarget, a trailing slash is stripped here rather than rejected, and
            // a failed lookup yields false instead of an exception.
            symLink = Funcs.RemoveTrailingSlash(symLink);

            //file or folder
            StringBuilder targetPath = new StringBuilder(65535);
            return VolumeManagement.QueryDosDevice(symLink, targetPath, targetPath.Capacity) != 0;
        }

        /// <summary>
        /// Plain concatenation with no separator, e.g. "Volume{x}" becomes "GLOBALROOTVolume{x}".
        /// </summary>
        public string ConvertWin32NameToNt(string win32Name)
        {
            string txt = GLOBALROOT + win32Name;
            return txt;
        }

        public string ConvertNtNameToWin32(string ntName)
        {
            string txt = PREFIX + ntName;
            return txt;
        }

        /// <param name="symLink">the symlink to check</param>
        /// <param name="chain">a LinkedList of symlink chain. First entry is a symlink requested to check, the last one is an ultimate target</param>
        /// <returns>Returns a final target of the symlink (last entry in the chain)</returns>
        public string SeekForTarget(string symLink, out LinkedList<String> chain)
        {
            string sym = symLink;
            // Stays equal to the input if the first lookup fails, so the method then returns
            // symLink unchanged with an empty chain; Prospect uses that equality to skip a volume.
            string original = sym;
            chain = new LinkedList<string>();

            while (true)
            {
                string callBackSym = sym;

                // Names that already start with GLOBAL get the \\?\ prefix before the lookup;
                // other names are looked up as they are.
                if (callBackSym.StartsWith(GLOBAL))
                {
                    callBackSym = ConvertNtNameToWin32(callBackSym);
                }
                try
                {
                    // A throw here is the loop's only exit. Example: "Volume{x}" resolves to a
                    // device path, the chain gets "GLOBALROOTVolume{x}", and if the next lookup on
                    // the device path fails, that device path is returned.
                    original = GetSymLinkTarget(callBackSym);
                    //adding to chain
                    if (!sym.StartsWith(GLOBAL))
                    {
                        // Only the chain entry is converted to NT form; sym is replaced by the
                        // lookup result right after, so the conversion never feeds the next
                        // lookup.
                        sym = ConvertWin32NameToNt(sym);
                    }

                    chain.AddLast(sym);

                    //now making the loop iteration
                    sym = original;
                }
                catch (Exception) //not a symlink any more
                {
                    break;
                }
            }

            return original;
        }

        /// <summary>
        /// Searches  a file system tree (starting from the specified path down (to the root directory
        /// i.e. the drive itself), reporting mount points along the way.
        /// </summary>
        public List<MountPointData> DiscoverPathMountPoints(string path)
        {
            //ALGORITHM (for Windows-mounted volumes)
            string curDir = null;
            StringBuilder buf;

            List<MountPointData> retList = new List<MountPointData>();

            buf = new StringBuilder(65535);

            // Handles drive-letter paths; path must have at least two characters or this indexing
            // throws.
            if (path[1] == ':')
            {
                curDir = path;
                // Both branches below break, so the body runs once per call, and climbing toward
                // the root happens through recursion on the parent directory.
                while ((bool)true)
                {
                    // buf receives the mount root that contains curDir, e.g. "C:\" for
                    // "C:\data\x"; curDir takes that value even when the call returns false.
                    bool ret = VolumeManagement.GetVolumePathName(curDir, buf, (uint)buf.Capacity);
                    curDir = buf.ToString();

                    // Empties buf so the GUID name written next is not appended to the path text.
                    buf.Length = 0;
                    if (ret)//found something
                    {
                        VolumeManagement.GetVolumeNameForVolumeMountPoint(curDir, buf, (uint)buf.Capacity);
                        retList.Add(new MountPointData(curDir, buf.ToString()));
                    }

                    DirectoryInfo parent = Directory.GetParent(curDir);
                    if (parent != null)
                    {

                        // Results for outer directories are appended after the current one, so the
                        // list runs from the innermost mount point outward.
                        List<MountPointData> ret2 = DiscoverPathMountPoints(parent.FullName);

                        //Some info coming from upper directories may be outdated,
                        //but we cannot detect anything here
                        retList.AddRange(ret2);
                        break;
                    }
                    else//root
                    {
                        break;
                    }
                }
            }
            else if (path[0] == '\\') //DFS root, get rid of prefix and check contents
            {
                // Prefixes GLOBALROOT, recurses, then removes that prefix from each returned mount
                // point. A path that starts with neither a drive letter nor a backslash gets an
                // empty list.
                List<MountPointData> result = DiscoverPathMountPoints(GLOBALROOT + path);
                foreach (var point in result)
                {
                    point.MountPoint = point.MountPoint.Replace(GLOBALROOT, String.Empty);
                }
                retList = result;
            }

            return retList;
        }

        /// <summary>
        /// Detects all internally mounted volumes.
        /// XP+
        /// </summary>
        public List<MountPointData> DiscoverVolumeMountPoints(String path)
        {
            List<MountPointData> retVol = new List<MountPointData>();
            StringBuilder volume = new StringBuilder(65535);
            // path names the volume to search; each found entry is relative to it and is joined to
            // it inside the loop.
            SafeHandle searchHandle = VolumeManagement.FindFirstVolumeMountPoint(path, volume,
                                                                      (uint) volume.Capacity);
            // An invalid search handle yields an empty list rather than an exception.
            if (searchHandle.IsInvalid)
            {
                int error = Marshal.GetLastWin32Error();
                return retVol;
            }

            do
            {
                String mountPoint = path + volume;
                // Empties the buffer so the GUID name is written into a clean builder;
                // FindNextVolumeMountPoint then overwrites it with the next relative name.
                volume.Length = 0;
                bool found = VolumeManagement.GetVolumeNameForVolumeMountPoint(mountPoint, volume, (uint)volume.Capacity);
                if (found)
                {
                    retVol.Add(new MountPointData(mountPoint, volume.ToString()));
                }
            } while (VolumeManagement.FindNextVolumeMountPoint(searchHandle.DangerousGetHandle(), volume, (uint)volume.Capacity));

            int lastError = Marshal.GetLastWin32Error();

            VolumeManagement.FindVolumeMountPointClose(searchHandle.DangerousGetHandle());
            return retVol;
        }

        /// <summary>
        /// Just UNICODE version of the GetLogicalDrives function
        /// </summary>
        public List<string> GetLogicalDrives()
        {
            List<String> retVal = new List<string>();
            // Bit i of the mask marks drive letter 'A'+i; for example 0b1101 yields "A", "C" and
            // "D", each without a colon.
            uint drives = VolumeManagement.GetLogicalDrives();
            uint mask = 0x00000001;
            // We mask and shift the bits to determine Driveletters and more
            for (int i = 0; i < 32; i++)
            {
                if ((drives & (mask << i)) != 0)
                {
                    // 65 is the character code of 'A'.
                    retVal.Add(Char.ConvertFromUtf32(65 + i));
                }
            }

            return retVal;
        }
    }
}
