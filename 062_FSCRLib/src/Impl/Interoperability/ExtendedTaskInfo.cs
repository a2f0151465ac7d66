/*
 * Carries the task info plus per-run collector settings: output pipe name, result path, item
 * identity and two omit lists. The omit lists are created once and exposed only through getters,
 * so callers fill them in place.
 */
using System.Collections.ObjectModel;
using FSCRLib.TaskInfo.Version2;

namespace FSCRLib.Impl.Interoperability
{
    public class ExtendedTaskInfo : InteropInfo
    {
        public CTaskInfo TaskInfo = new CTaskInfo();
        private readonly Collection<string> _omitStoreList = new Collection<string>();
        private readonly Collection<string> _omitCollectList = new Collection<string>();
        public string PipeName;
        public string ResultPath;
        public string ItemName;
        public string ItemType;
        public string ItemId;
        public string PersistentName;

        public ExtendedTaskInfo() { }

        public Collection<string> OmitStoreList
        {
            get { return _omitStoreList;}
        }

        public Collection<string> OmitCollectList
        {
            get { return _omitCollectList; }
        }
    }
}
