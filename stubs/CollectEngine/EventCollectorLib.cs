// Stands in for the interop of the product's event collector type library (EventCollectorLib, the COM
// task objects of its native collect engine over Windows' event logs). COM as on Windows: the classes are
// ComImport, so creating one needs the registered engine. Only the members 097 SCMLib and 003 EventManager call.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EventCollectorLib
{
    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F01"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITaskConfig
    {
        void SetEventLog(string eventLog);
        void SetFilter(string filter);
        void SetSavePath(string savePath);
        void SetLastPosition(uint lastRecordNumber, uint lastTimeWritten);
        void SetLoadFromEvtFile(string evtFile);
        void UseCompactLogName(string compactName);
        int PreferredAPI { get; set; }
        bool SeekLastFirstRun { get; set; }
        string Commit();
        void CollectEventResources(bool collect);
        void ResolveComputerName(bool resolve);
        bool ResolveSIDs { get; set; }
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F02"), CoClass(typeof(TaskConfigClass))]
    public interface TaskConfig : ITaskConfig
    {
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F03"), ClassInterface(ClassInterfaceType.None)]
    public class TaskConfigClass : TaskConfig
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetEventLog(string eventLog);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetFilter(string filter);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetSavePath(string savePath);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetLastPosition(uint lastRecordNumber, uint lastTimeWritten);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetLoadFromEvtFile(string evtFile);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void UseCompactLogName(string compactName);
        public virtual extern int PreferredAPI
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
        }
        public virtual extern bool SeekLastFirstRun
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
        }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern string Commit();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void CollectEventResources(bool collect);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void ResolveComputerName(bool resolve);
        public virtual extern bool ResolveSIDs
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
        }
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F04"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITaskResult
    {
        void Init(string taskResult);
        string EventLog { get; }
        string EventFileName { get; }
        string Warning { get; }
        int ErrorCode { get; }
        string ErrorText { get; }
        bool LastEventFound { get; }
        IComputerInfo ComputerInfo { get; }
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F05"), CoClass(typeof(TaskResultClass))]
    public interface TaskResult : ITaskResult
    {
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F06"), ClassInterface(ClassInterfaceType.None)]
    public class TaskResultClass : TaskResult
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Init(string taskResult);
        public virtual extern string EventLog { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string EventFileName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string Warning { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern int ErrorCode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string ErrorText { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern bool LastEventFound { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern IComputerInfo ComputerInfo { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F07"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComputerInfo
    {
        string Domain { get; }
        string FullName { get; }
        uint Type { get; }
        uint VersionMajor { get; }
        uint VersionMinor { get; }
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F08"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILogInfo
    {
        string Name { get; }
        string DisplayName { get; }
        bool Enabled { get; }
        uint NumOfRecords { get; }
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F09"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITaskResult2
    {
        void Init(string taskResult);
        int ErrorCode { get; }
        string ErrorText { get; }
        object LogInfoList { get; }
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F0A"), CoClass(typeof(TaskResult2Class))]
    public interface TaskResult2 : ITaskResult2
    {
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F0B"), ClassInterface(ClassInterfaceType.None)]
    public class TaskResult2Class : TaskResult2
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Init(string taskResult);
        public virtual extern int ErrorCode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string ErrorText { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern object LogInfoList { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
    }

    public enum IncludingFilterType
    {
        Default = 0,
        AlertingFilter = 1
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F0C"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Filter
    {
        string Computer { get; set; }
        string Description { get; set; }
        string DisplayName { get; set; }
        string EventLog { get; set; }
        string EventID { get; set; }
        uint EventType { get; set; }
        uint Flags { get; set; }
        string Level { get; set; }
        long Keywords { get; set; }
        uint DateFrom { get; set; }
        uint EventCategory { get; set; }
        string EventSource { get; set; }
        string Guid { get; set; }
        object Strings { get; set; }
        string User { get; set; }
        void SetString(uint index, string value);
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F0D"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface EventLog
    {
        string Name { get; set; }
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F0E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IFilters
    {
        void Init(string managementFile);
        Filter AddIncludingFilterEx(IncludingFilterType type);
        Filter AddExcludingFilterEx(IncludingFilterType type);
        EventLog AddLog();
        bool UseFilter { get; set; }
        System.Collections.IEnumerable EventLogs { get; }
        void Commit();
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F0F"), CoClass(typeof(FiltersClass))]
    public interface Filters : IFilters
    {
    }

    [ComImport, Guid("6A3C1F0E-5B7D-4C2A-9E41-0C7D2B8A1F10"), ClassInterface(ClassInterfaceType.None)]
    public class FiltersClass : Filters
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Init(string managementFile);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern Filter AddIncludingFilterEx(IncludingFilterType type);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern Filter AddExcludingFilterEx(IncludingFilterType type);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern EventLog AddLog();
        public virtual extern bool UseFilter { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern System.Collections.IEnumerable EventLogs { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Commit();
    }
}
