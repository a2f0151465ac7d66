/*
 * Tracks the open folders while paths of a tree arrive one by one in order, deciding where each
 * folder's file-count and folder-count slots sit in the output stream. NextPath pops the folders
 * the new path has left, pushes new folders, and reserves a parent's slots at the offset where its
 * first child appears. Each slot takes sizeof(byte) plus sizeof(uint), 5 bytes. After each
 * NextPath the caller reads the flags and CountersToUpdate, which give the final counts of popped
 * folders by slot offset; CurrentCounters gives those of folders still open.
 */
using System.Collections.Generic;
using System.Text;

using FSCRLib.ShareAnalysis;
using FSCRLib.UFunctions;

namespace FSCRLib.StaticReports.Interoperability
{
    internal class TreeState
    {
        /// <summary>
        /// Open folders from the root at index 0 downward; joining their names with backslashes
        /// rebuilds the deepest open path.
        /// </summary>
        private List<FolderEntry> dirStack = new List<FolderEntry>();

        internal bool NextRoot { get { return nextRoot; } }
        
        private bool nextRoot;
        
        internal TreeState() {}
        
        internal bool IsChildFileSequenceStart { get { return isChildFileSequenceStart; }}
        
        internal bool IsChildFolderSequenceStart { get { return isChildFolderSequenceStart; }}
        
        /// <summary>
        /// Returns a copy; before the first NextPath call the field is still null, so this throws.
        /// </summary>
        internal IDictionary<ulong, uint> CountersToUpdate { get { return new Dictionary<ulong, uint>(countersToUpdate); } }
        
        private bool isChildFileSequenceStart;
        private bool isChildFolderSequenceStart;
        private IDictionary<ulong, uint> countersToUpdate;
        
        /// <summary>
        /// Each open folder adds two offset keys, so two equal offsets, such as two zero offsets
        /// still unassigned, make Add throw.
        /// </summary>
        internal IDictionary<ulong, uint> CurrentCounters { get { return GetCountersInternal(0); } }
        
        private IDictionary<ulong, uint> GetCountersInternal(int startIndex)
        {
            var retval = new Dictionary<ulong, uint>();
            for (int i = startIndex; i < dirStack.Count; ++i)
            {
                var dirEntry = dirStack[i];
                retval.Add(dirEntry.FolderCountOffset, dirEntry.FolderCount);
                retval.Add(dirEntry.FileCountOffset, dirEntry.FileCount);
            }
            return retval;
        }
        
        /// <summary>
        /// Gives each folder from the top of the stack down to startIndex a slot for any counter
        /// not yet placed, appending 5-byte slots from currentOffset. Example: two empty folders
        /// closed at offset 300 get file/folder slots 300/305 and 310/315.
        /// </summary>
        internal void CloseTree(int startIndex, ulong currentOffset)
        {
            var top = currentOffset;
            
            for (int i = dirStack.Count - 1; i >= startIndex; --i)
            {
                var dirEntry = dirStack[i];
                
                if (dirEntry.FileCountOffset == 0)
                {
                    dirEntry.FileCountOffset = top;
                    top += sizeof(byte) + sizeof(uint);
                }
                
                if (dirEntry.FolderCountOffset == 0)
                {
                    dirEntry.FolderCountOffset = top;
                    top += sizeof(byte) + sizeof(uint);
                }
            }
        }

        internal void NextPath(string path, bool isFolder, ulong currentOffset)
        {
            // Per-call outputs are reset first, so the flags and CountersToUpdate describe only
            // this path.
            nextRoot = false;
            countersToUpdate = new Dictionary<ulong, uint>();
            isChildFileSequenceStart = false;
            isChildFolderSequenceStart = false;
            
            if (dirStack.Count > 0)
            {
                int lastEqualIndex;
                //check for first separating subpath
                for (lastEqualIndex = dirStack.Count - 1; 
                        lastEqualIndex >= 0 &&
                        !ShareHelper.CheckDereferencedPathNesting(GetPath(dirStack, lastEqualIndex), FileInfoU.GetParent(path), false);
                      --lastEqualIndex);
                
                // If the match is not the top folder, the folders above it are being left; they
                // and the matched folder get any missing slots. With no match (-1) the whole
                // stack, root included, is closed.
                if (lastEqualIndex != dirStack.Count - 1)
                {
                    CloseTree(lastEqualIndex >=0 ? lastEqualIndex : 0, currentOffset);
                }
                
                // The left folders' final counts are captured before the stack is cut back to the
                // matched folder.
                countersToUpdate = GetCountersInternal(lastEqualIndex + 1);
                 
                dirStack = dirStack.GetRange(0, lastEqualIndex + 1);
            }
            
            // An empty stack means a new root starts; it must be a folder, and a file here throws
            // with the path as message.
            if (dirStack.Count == 0)
            {
                if (!isFolder)
                {
                    throw new System.InvalidOperationException(path);
                }
                
                dirStack.Add(new FolderEntry(Funcs.RemoveTrailingSlash(path)));
                nextRoot = true;
            }
            else if (isFolder)
            {
                dirStack.Add(new FolderEntry(FileInfoU.GetFileName(path)));
            }
            
            // Depth counts components after the root name, so stackSize is the parent's index plus
            // one. Example: root C:\r, path C:\r\a\b leaves "\a\b", two parts, parent at index 1;
            // a root leaves none, so no counter changes.
            var rootLength = dirStack[0].Name.Length;
            int stackSize = ComputeStackSize(path.Remove(0, rootLength));
            
            // The parent must already be open; a path deeper than the stack is rejected.
            if (stackSize > dirStack.Count)
            {
                throw new System.InvalidOperationException();
            }
            
            var dirIndex = stackSize - 1;
            if (dirIndex >= 0)
            {
                // On a parent's first child folder, its file slot takes currentOffset and its
                // folder slot follows 5 bytes later. Example: at offset 200 this gives 200 and
                // 205, but after earlier files only the folder slot, at 200.
                if (isFolder)
                {
                    if (dirStack[dirIndex].FileCountOffset == 0)
                    {
                        dirStack[dirIndex].FileCountOffset = currentOffset;
                        isChildFileSequenceStart = true;
                    }
                    if (dirStack[dirIndex].FolderCountOffset == 0)
                    {
                        dirStack[dirIndex].FolderCountOffset = currentOffset +
                          ((uint)(isChildFileSequenceStart ? 
                                  sizeof(byte) + sizeof(uint) : 
                                  0));
                        isChildFolderSequenceStart = true;
                    }
                    
                    dirStack[dirIndex].FolderCount += 1;
                }
                else
                {
                    // A file child only needs the file-count slot; the folder slot waits for a
                    // later child folder or CloseTree.
                    if (dirStack[dirIndex].FileCountOffset == 0)
                    {
                        dirStack[dirIndex].FileCountOffset = currentOffset;
                        isChildFileSequenceStart = true;
                    }
                    dirStack[dirIndex].FileCount += 1;
                }
            }
        }
        
        /// <summary>
        /// Every name is followed by a backslash, so root C:\r alone gives "C:\r\".
        /// </summary>
        private static string GetPath(List<FolderEntry> dirStack, int index)
        {
            var sb = new StringBuilder();
            for (int i = 0; i <= index; ++i)
            {
                sb.Append(dirStack[i].Name);
                sb.Append('\\');
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Empty segments are dropped, so leading, trailing or doubled backslashes add no depth.
        /// </summary>
        private static int ComputeStackSize(string path)
        {
            return path.Split(new char[]{'\\'}, System.StringSplitOptions.RemoveEmptyEntries).Length;
        }
    }
}
