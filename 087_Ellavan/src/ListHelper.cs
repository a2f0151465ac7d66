/*
 * Tells whether a list has items; a null list throws ArgumentNullException instead of counting as
 * empty.
 */
using System;
using System.Collections.Generic;

internal static class ListHelper
{
    internal static bool IsNotEmpty<T>(List<T> value)
    {
        if(value == null)
            throw new ArgumentNullException();

        return value.Count != 0;
    }
}
