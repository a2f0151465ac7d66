using System;
using System.Runtime.InteropServices;

namespace Ellavan.AuditCore.Internal
{
    /// <summary>
    /// Reference to a native node of DataLayer.dll. Each handle that owns its pointer holds one
    /// reference on the node; Duplicate takes another one.
    /// </summary>
    public sealed class ACNodeHandle : SafeHandle
    {
        public ACNodeHandle()
            : base(IntPtr.Zero, true)
        {
        } // ACNodeHandle.ACNodeHandle

        public ACNodeHandle(IntPtr pNode, bool bOwnsHandle)
            : base(IntPtr.Zero, bOwnsHandle)
        {
            SetHandle(pNode);
        } // ACNodeHandle.ACNodeHandle

        public override bool IsInvalid { get { return handle == IntPtr.Zero; } }

        public ACNodeHandle Duplicate()
        {
            if (!IsInvalid)
                _ = (Hrx)NativeMethods.AcnAddRefNode(handle);
            return new ACNodeHandle(handle, true);
        } // ACNodeHandle.Duplicate

        public bool IsSame(ACNodeHandle other)
        {
            return other != null && other.handle == handle;
        } // ACNodeHandle.IsSame

        public IntPtr GetHandle()
        {
            return handle;
        } // ACNodeHandle.GetHandle

        protected override bool ReleaseHandle()
        {
            return NativeMethods.AcnReleaseNode(handle) >= 0;
        } // ACNodeHandle.ReleaseHandle

        static class NativeMethods
        {
            [DllImport("DataLayer.dll")]
            public static extern int AcnAddRefNode(IntPtr hNode);

            [DllImport("DataLayer.dll")]
            public static extern int AcnReleaseNode(IntPtr hNode);
        } // class NativeMethods
    } // class ACNodeHandle

    /// <summary>
    /// Reference to a native component object (a named instance, an operations group, a retrieval
    /// context, a subscription). Empty (invalid) handles stand for "none" in the native calls.
    /// </summary>
    public sealed class ComponentBaseHandle : SafeHandle
    {
        public ComponentBaseHandle()
            : base(IntPtr.Zero, true)
        {
        } // ComponentBaseHandle.ComponentBaseHandle

        ComponentBaseHandle(IntPtr pComponent)
            : base(IntPtr.Zero, true)
        {
            SetHandle(pComponent);
        } // ComponentBaseHandle.ComponentBaseHandle

        public override bool IsInvalid { get { return handle == IntPtr.Zero; } }

        public ComponentBaseHandle Duplicate()
        {
            if (!IsInvalid)
                _ = (Hrx)ComponentsLib.NativeMethods.CompAddRef(handle);
            return new ComponentBaseHandle(handle);
        } // ComponentBaseHandle.Duplicate

        protected override bool ReleaseHandle()
        {
            return ComponentsLib.NativeMethods.CompRelease(handle) >= 0;
        } // ComponentBaseHandle.ReleaseHandle
    } // class ComponentBaseHandle

    /// <summary>
    /// One reference on the initialized components library; disposing gives it back.
    /// </summary>
    public sealed class CompLibInitHandle : IDisposable
    {
        internal CompLibInitHandle()
        {
            _ = (Hrx)ComponentsLib.NativeMethods.CompLibInitialize();
        } // CompLibInitHandle.CompLibInitHandle

        ~CompLibInitHandle()
        {
            Release();
        }

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        } // CompLibInitHandle.Dispose

        void Release()
        {
            if (!m_bReleased)
            {
                m_bReleased = true;
                ComponentsLib.NativeMethods.CompLibUninitialize();
            }
        } // CompLibInitHandle.Release

        bool m_bReleased;
    } // class CompLibInitHandle

    /// <summary>
    /// The native components library: initialization references and named component instances.
    /// </summary>
    public static class ComponentsLib
    {
        public static CompLibInitHandle Initialize()
        {
            return new CompLibInitHandle();
        } // ComponentsLib.Initialize

        public static CompLibInitHandle GetInitReference()
        {
            return new CompLibInitHandle();
        } // ComponentsLib.GetInitReference

        public static ComponentBaseHandle GetNamedInstance(string instanceName, Guid iid)
        {
            ComponentBaseHandle hInstance;
            _ = (Hrx)NativeMethods.CompGetNamedInstance(instanceName, ref iid, out hInstance);
            return hInstance;
        } // ComponentsLib.GetNamedInstance

        internal static class NativeMethods
        {
            [DllImport("ComponentsLib.dll")]
            public static extern int CompLibInitialize();

            [DllImport("ComponentsLib.dll")]
            public static extern int CompLibUninitialize();

            [DllImport("ComponentsLib.dll", CharSet = CharSet.Unicode)]
            public static extern int CompGetNamedInstance(string instanceName, ref Guid iid, out ComponentBaseHandle hInstance);

            [DllImport("ComponentsLib.dll")]
            public static extern int CompAddRef(IntPtr hComponent);

            [DllImport("ComponentsLib.dll")]
            public static extern int CompRelease(IntPtr hComponent);
        } // class NativeMethods
    } // class ComponentsLib
} // namespace Ellavan.AuditCore.Internal
