/*
 * Wraps another Stream and forwards every overridden member to it, letting callers attach optional
 * hooks around each call. A Before hook, when set, runs first and receives the call's arguments.
 * Then the wrapped stream is called, and then an After hook runs. For members that return a value,
 * the After hook is a function that receives the wrapped stream's result, and its return value is
 * what the caller gets, so it can observe or replace the result. A null hook is skipped, and if
 * the wrapped call throws, the After hook does not run.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Ellavan.Spa.Common.Streams
{
    /// <summary>
    /// This class can be used to control stream behaviour. You can use it for logging or forwarding actions.
    /// </summary>
    public class StreamDecorator : Stream
    {
        /// <summary>
        /// The wrapped stream, set once in the constructor and never replaced, so every hook and
        /// every forwarded call works against the same underlying stream.
        /// </summary>
        private readonly Stream target;

        public StreamDecorator([NotNull]Stream target)
        {
            this.target = Throw.IfNullElseReturn(target, "target");
        }

        #region Methods before some call

        /// <summary>
        /// Before hooks for getters and for Flush take no parameters; hooks for calls with
        /// arguments get the same values the caller passed, before the wrapped stream sees them.
        /// </summary>
        public Action CanRead_Before { get; set; }

        public Action CanSeek_Before { get; set; }

        public Action CanWrite_Before { get; set; }

        public Action Length_Before { get; set; }

        public Action GetPosition_Before { get; set; }
        
        public Action<long> SetPosition_Before { get; set; }
        
        public Action Flush_Before { get; set; }

        public Action<byte[], int, int> Read_Before { get; set; }

        public Action<long, SeekOrigin> Seek_Before { get; set; }

        public Action<long> SetLength_Before { get; set; }

        public Action<byte[], int, int> Write_Before { get; set; }
        #endregion

        #region Methods after some call
        /// <summary>
        /// After hooks typed Func&lt;T,T&gt; transform the wrapped result: with Length_After = l
        /// =&gt; l - 10 and a 100-byte wrapped stream, Length reports 90.
        /// </summary>
        public Func<bool, bool> CanRead_After { get; set; }

        public Func<bool, bool> CanSeek_After { get; set; }

        public Func<bool, bool> CanWrite_After { get; set; }

        public Func<long, long> Length_After { get; set; }

        public Func<long, long> GetPosition_After { get; set; }

        /// <summary>
        /// After hooks for void operations take no arguments and run only once the wrapped call has
        /// returned normally.
        /// </summary>
        public Action SetPosition_After { get; set; }

        public Action Flush_After { get; set; }

        public Func<int, int> Read_After { get; set; }

        public Func<long, long> Seek_After { get; set; }

        public Action SetLength_After { get; set; }

        public Action Write_After { get; set; }
        #endregion
        #region Stream interface impl.
        public override bool CanRead
        {
            get
            {
                if (CanRead_Before != null)
                    CanRead_Before();
                // The wrapped property is read exactly once per get, whichever branch of the
                // conditional is chosen.
                return CanRead_After == null ? target.CanRead : CanRead_After(target.CanRead);
            }
        }

        public override bool CanSeek
        {
            get
            {
                if (CanSeek_Before != null)
                    CanSeek_Before();
                return CanSeek_After == null ? target.CanSeek : CanSeek_After(target.CanSeek);
            }
        }

        public override bool CanWrite
        {
            get
            {
                if (CanWrite_Before != null)
                    CanWrite_Before();
                return CanWrite_After == null ? target.CanWrite : CanWrite_After(target.CanWrite);
            }
        }

        public override long Length
        {
            get
            {
                if (Length_Before != null)
                    Length_Before();
                return Length_After == null ? target.Length : Length_After(target.Length);
            }
        }

        public override long Position
        {
            get
            {
                if (GetPosition_Before != null)
                    GetPosition_Before();
                return GetPosition_After == null ? target.Position : GetPosition_After(target.Position);
            }

            set
            {
                if (SetPosition_Before != null)
                    SetPosition_Before(value);
                // The value is forwarded as given; SetPosition_Before can observe it but cannot
                // change what the wrapped stream receives.
                target.Position = value;
                if (SetPosition_After != null)
                    SetPosition_After();
            }
        }

        public override void Flush()
        {
            if (Flush_Before != null)
                Flush_Before();
            target.Flush();
            if (Flush_After != null)
                Flush_After();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (Read_Before != null)
                Read_Before(buffer, offset, count);
            // Read_After receives only the byte count from the wrapped stream, so it can report a
            // different count but cannot see the data; Read_Before sees the buffer before it is
            // filled.
            return Read_After == null ? target.Read(buffer, offset, count) : Read_After(target.Read(buffer, offset, count));
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (Seek_Before != null)
                Seek_Before(offset, origin);
            return Seek_After == null ? target.Seek(offset, origin) : Seek_After(target.Seek(offset, origin));
        }

        public override void SetLength(long value)
        {
            if (SetLength_Before != null)
                SetLength_Before(value);
            target.SetLength(value);
            if (SetLength_After != null)
                SetLength_After();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (Write_Before != null)
                Write_Before(buffer, offset, count);
            target.Write(buffer, offset, count);
            if (Write_After != null)
                Write_After();
        }

        #endregion
 
    }
}
