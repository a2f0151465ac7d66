/*
 * Argument-null checks, plus helpers that raise a Win32Exception when a native call returns a
 * failure value.
 */
using System;
using System.ComponentModel;

namespace Ellavan.Spa.Common
{
	public static class Validation
	{
		public static void ArgumentNotNull(object argumentValue, string argumentName)
		{
			if (argumentValue == null)
				throw new ArgumentNullException(argumentName);
		}

		public static void ThrowLastError()
		{
			// The parameterless Win32Exception takes its code and message from the last Win32
			// error, so this must run right after the failing native call.
			throw new Win32Exception();
		}

		public static void ThrowLastErrorIf(IntPtr value, IntPtr notValidValue)
		{
			if (value == notValidValue)
				ThrowLastError();
		}

		public static void ThrowLastErrorIf(bool value, bool notValidValue)
		{
			if (value == notValidValue)
				ThrowLastError();
		}

		public static void ThrowLastErrorIf(bool condition)
		{
			if(condition)
				ThrowLastError();
		}
    }

}
