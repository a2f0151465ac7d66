/*
 * Reports whether an array holds at least one element, throwing ArgumentNullException when the
 * array is null.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayChecks
{
    internal static bool HasElements<T>(T[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException();
        return arr.Length != 0;
    }
}
