/*
 * Argument guard helpers that throw ArgumentNullException or ArgumentException naming the
 * parameter. The returning forms hand back the checked value, so a check and an assignment fit in
 * one expression.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.Collections;

    /// <summary>
    /// Provides a set of methods to interrupt process
    /// </summary>
    public static class Throw
    {
        #region Public methods

        /// <summary>
        /// For a non-nullable value type T the comparison with null is always false, so this never
        /// throws.
        /// </summary>
        public static void IfNull<T>(T instance, string name)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static T IfNullElseReturn<T>(T instance, string name)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(name);
            }

            return instance;
        }

        public static string IfNullOrEmptyElseReturn(string instance, string name)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(name);
            }

            // Only the empty string is rejected here; a string made only of whitespace passes.
            if (instance == string.Empty)
            {
                throw new ArgumentException("String must be not empty", name);
            }

            return instance;
        }

        public static void IfCountNotEqual(ICollection collection, int expectedLength, string name)
        {
            if (collection.Count != expectedLength) 
            {
                // The message carries both counts, for example: Actual count '2' is not equal to
                // expected '3'.
                throw new ArgumentException(string.Format("Actual count '{0}' is not equal to expected '{1}'", collection.Count, expectedLength), name);
            }
        }

        public static void IfNotOfTypeElseConvert<T>(object instance, string name, out T result) where T : class
        {
            IfNull(instance, name);
            // The as operator allows only reference and boxing conversions, so user-defined
            // conversions are not applied. On failure, the message names the actual runtime type
            // and the expected type.
            result = instance as T;
            if (result == null)
            {
                throw new ArgumentException(
                    string.Format(
                        "Actual type '{0}' is not convertible to expected type '{1}'",
                        instance.GetType(),
                        typeof(T)),
                    name);
            }
        }

        #endregion
    }
}
