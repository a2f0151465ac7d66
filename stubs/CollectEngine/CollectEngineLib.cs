// Stands in for the interop of the product's collect engine type library (CollectEngineLib, the native COM
// engine that runs event collector tasks against a server's event logs). COM as on Windows: the classes are
// ComImport, so creating one needs the registered engine. Only the members 097 SCMLib and 003 EventManager call.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CollectEngineLib
{
    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A01"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICollectSession
    {
        string AddTask(string taskConfig);
        void Run(string productName);
        string GetTaskResult(string taskId);
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A02"), CoClass(typeof(CollectSessionClass))]
    public interface CollectSession : ICollectSession
    {
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A03"), ClassInterface(ClassInterfaceType.None)]
    public class CollectSessionClass : CollectSession
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern string AddTask(string taskConfig);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Run(string productName);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern string GetTaskResult(string taskId);
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A04"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICollectEngine
    {
        CollectSession CreateSession(string serverName, bool local);
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A05"), CoClass(typeof(CollectEngineClass))]
    public interface CollectEngine : ICollectEngine
    {
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A06"), ClassInterface(ClassInterfaceType.None)]
    public class CollectEngineClass : CollectEngine
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern CollectSession CreateSession(string serverName, bool local);
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A07"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICollectEngine_3
    {
        CollectSession CreateSession(string serverName, bool useAgents, bool local, bool writeAgentsToAppLog);
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A08"), CoClass(typeof(CollectEngine_3Class))]
    public interface CollectEngine_3 : ICollectEngine_3
    {
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A09"), ClassInterface(ClassInterfaceType.None)]
    public class CollectEngine_3Class : CollectEngine_3
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern CollectSession CreateSession(string serverName, bool useAgents, bool local, bool writeAgentsToAppLog);
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A0A"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IFileCompress
    {
        void PackFile(string sourcePath, string packedPath);
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A0B"), CoClass(typeof(FileCompressClass))]
    public interface FileCompress : IFileCompress
    {
    }

    [ComImport, Guid("7B4D2A1F-6C8E-4D3B-8F52-1D8E3C9B2A0C"), ClassInterface(ClassInterfaceType.None)]
    public class FileCompressClass : FileCompress
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void PackFile(string sourcePath, string packedPath);
    }
}
