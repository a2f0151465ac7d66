#region

using System;
using System.Runtime.InteropServices;

#endregion

/// <summary>
/// Utility class to inspect and compare arrays in a safe and quick manner.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayHelpers
{
    /// <summary>
    /// Determines whether the specified array has elements.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="array">The array.</param>
    /// <returns>
    /// 	<c>true</c> if the specified array is not empty; otherwise, <c>false</c>.
    /// </returns>
    internal static bool HasElements<T>(T[] array)
    {
        // Null is rejected rather than treated as empty, so callers must check for null first.
        if(array == null)
        {
            throw new ArgumentNullException();
        }

        return array.Length != 0;
    }

    /// <summary>
    /// Compares two byte arrays element by element.
    /// </summary>
    /// <param name="arr0">The array0.</param>
    /// <param name="arr1">The array1.</param>
    /// <returns></returns>
    internal static bool BytesEqual(byte[] arr0, byte[] arr1)
    {
        if (arr0 == null || arr1 == null)
        {
            throw new ArgumentNullException();
        }

        // The same instance is equal without scanning.
        if (ReferenceEquals(arr0, arr1))
        {
            return true;
        }

        // Different lengths end the comparison early; two empty arrays are equal.
        if (arr0.Length != arr1.Length)
        {
            return false;
        }

        for (int i = 0; i < arr0.Length; i++)
        {
            if (arr0[i] != arr1[i])
            {
                return false;
            }
        }

        return true;
    }
}
