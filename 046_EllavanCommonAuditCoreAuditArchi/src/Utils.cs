/*
 * Generic guard that throws ArgumentNullException carrying the given name, or else returns the
 * value unchanged so it can be used inside an assignment.
 */
using System;

namespace Ellavan.Common.AuditCore.AuditArchive
{
    internal class Utils
    {
        internal static T ValidateNotNull<T>(T value, string name) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
            return value;
        }
    }
}
