// Stands in for the interop of the product's event collector type library (EventCollectorLib, the COM
// task objects of its native collect engine over Windows' event logs). COM as on Windows: the classes are
// ComImport, so creating one needs the registered engine. Only the members 097 SCMLib calls.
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
    }
}
