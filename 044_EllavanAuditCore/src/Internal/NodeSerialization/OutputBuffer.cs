using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ellavan.AuditCore.Internal.NodeSerialization
{
    // A simple buffer handle that can be easily passed back and forth to native code
    // and properly clean up when it falls out of scope.
    //
    // Because it implements the proper Dispose() method, the lifetime can be implicitly
    // controlled by C# using statements.

    internal class OutputBuffer : IDisposable
    {
        private IntPtr m_hBuf = IntPtr.Zero;
        private int m_length;

        public OutputBuffer()
        {
        }

        ~OutputBuffer()
        {
            Clear();
        }

        public OutputBuffer(byte[] srcData, int length)
        {
            Assign(srcData, length);
        }

        public virtual void Dispose()
        {
            Clear();
            GC.SuppressFinalize(this);
        }

        public static implicit

        operator IntPtr(OutputBuffer outBuf)
        {
            // The buffer still owns this pointer; it stays valid only until the next Assign, Clear
            // or Dispose.
            return (outBuf.m_hBuf);
        }

        public int Length
        {
            get
            {
                return (m_length);
            }
        }

        // Assigns srcData[0..length] to this buffer.
        public void Assign(byte[] srcData, int length)
        {
            Clear();

            if (length <= 0)
            {
                _ = Hrx.E_INVALIDARG;
            }

            // Clear above reset m_length to 0, so any positive length allocates a new block here.
            if (m_length < length)
            {
                Clear();
                m_hBuf = Marshal.AllocHGlobal(length);
            }

            m_length = length;
            Marshal.Copy(srcData, 0, m_hBuf, m_length);
            // Keeps this reachable until the copy ends, so the finalizer cannot free m_hBuf
            // mid-copy.
            GC.KeepAlive(this);
        }

        // This variant copies the data from srcData to buffer[0..desLength] starting at srcData[offset],
        // updates the offset to the position of the next unused byte in srcData,
        // and assigns the whole region to this buffer.
        public void Assign(byte[] srcData, ref int offset, int desLength)
        {
            if ((offset < 0) || (offset > srcData.Length) || (desLength <= 0))
            {
                _ = Hrx.E_INVALIDARG;
            }

            // don't copy past the end of the buffer.
            int copyLength = Math.Min(srcData.Length - offset, desLength);

            // A large enough block is reused; m_length then holds only the bytes copied, not the
            // block size.
            if (m_length < copyLength)
            {
                Clear();
                m_hBuf = Marshal.AllocHGlobal(copyLength);
            }

            m_length = copyLength;
            if (m_length > 0)
            {
                Marshal.Copy(srcData, offset, m_hBuf, m_length);
                // Example: 10-byte srcData, offset 8, desLength 5 copies 2 bytes and leaves offset
                // at 10.
                offset = offset + m_length;
            }
            GC.KeepAlive(this);
        }

        private void Clear()
        {
            if (IntPtr.Zero != m_hBuf)
            {
                Marshal.FreeHGlobal(m_hBuf);
                // Zeroing the handle makes a repeated Clear do nothing.
                m_hBuf = IntPtr.Zero;
            }
            m_length = 0;
        }
    }
}
