using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// Result code of a core call carried as an exception. Every native result passes through the
    /// conversion from int (or HRes): a failing code (high bit set) is thrown there, a success code
    /// gives an Hrx that is simply discarded.
    /// </summary>
    [Serializable]
    public class Hrx : Exception
    {
        public const int Ok             = 0;
        public const int E_NOTIMPL      = unchecked((int)0x80004001);
        public const int E_POINTER      = unchecked((int)0x80004003);
        public const int E_FAIL         = unchecked((int)0x80004005);
        public const int E_INVALIDARG   = unchecked((int)0x80070057);

        public Hrx(int errorCode)
            : base(MakeMessage(errorCode))
        {
            HResult = errorCode;
        } // Hrx.Hrx

        public int ErrorCode { get { return HResult; } }

        public bool Failed { get { return HResult < 0; } }

        public static implicit operator Hrx(int code)
        {
            Hrx hrx = new Hrx(code);

            if (hrx.Failed)
                throw hrx;

            return hrx;
        } // Hrx.operator Hrx(int)

        public static explicit operator Hrx(HRes code)
        {
            return (Hrx)code.Value;
        } // Hrx.operator Hrx(HRes)

        public static void ThrowExceptionFromCode(int code)
        {
            _ = (Hrx)code;
        } // Hrx.ThrowExceptionFromCode

        public static void ThrowExceptionFromCode(Hrx hrx)
        {
            if (hrx != null && hrx.Failed)
                throw hrx;
        } // Hrx.ThrowExceptionFromCode

        public static void ThrowOnError(int code)
        {
            _ = (Hrx)code;
        } // Hrx.ThrowOnError

        public static void ThrowIfNotOk(int code)
        {
            if (code != Ok)
                throw new Hrx(code < 0 ? code : E_FAIL);
        } // Hrx.ThrowIfNotOk

        public static void ThrowIfFalse(bool condition)
        {
            if (!condition)
                throw new Hrx(E_FAIL);
        } // Hrx.ThrowIfFalse

        public static void ThrowInvalidArg()
        {
            throw new Hrx(E_INVALIDARG);
        } // Hrx.ThrowInvalidArg

        static string MakeMessage(int code)
        {
            return string.Format(CultureInfo.InvariantCulture, "Error 0x{0:X8}", code);
        } // Hrx.MakeMessage
    } // class Hrx

    /// <summary>
    /// HRESULT value as returned by the native calls; checked only where the caller asks.
    /// </summary>
    public struct HRes
    {
        public static readonly HRes S_OK            = new HRes(0);
        public static readonly HRes E_INVALIDARG    = new HRes(Hrx.E_INVALIDARG);
        public static readonly HRes E_NOT_FOUND     = new HRes(unchecked((int)0x80070490));

        public HRes(int value)
        {
            Value = value;
        } // HRes.HRes

        public int Value { get; }

        public bool Succeeded()
        {
            return Value >= 0;
        } // HRes.Succeeded

        public void CheckStatus()
        {
            _ = (Hrx)Value;
        } // HRes.CheckStatus

        public void CheckIgnoring(HRes ignored)
        {
            if (Value != ignored.Value)
                _ = (Hrx)Value;
        } // HRes.CheckIgnoring

        public static explicit operator HRes(int value)
        {
            return new HRes(value);
        }

        public static bool operator ==(HRes a, int b) { return a.Value == b; }
        public static bool operator !=(HRes a, int b) { return a.Value != b; }
        public static bool operator ==(HRes a, HRes b) { return a.Value == b.Value; }
        public static bool operator !=(HRes a, HRes b) { return a.Value != b.Value; }

        public override bool Equals(object obj)
        {
            return obj is HRes && ((HRes)obj).Value == Value;
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", Value);
        }
    } // struct HRes
} // namespace Ellavan.AuditCore
