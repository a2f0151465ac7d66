using System;

namespace Ellavan.Spa.Common
{
    /// <summary> 
    /// Utility methods for the casting client types to required parameter types.
    /// Uses functional programming to work with the structure.
    /// Information about the conception can be found in David A. Watt's book, 
    /// "Programming language design concepts", section 11.3.
    /// </summary>
    public static class Binder
    {
        /// <summary>
        /// Wraps a callback on the derived type so it can be stored where a callback on the base
        /// type is expected; arguments of another type are skipped silently.
        /// </summary>
        public static Action<TExpected> GetDynamicCastAction<TExpected, TActual>(Action<TActual> action)
            where TExpected : class
            where TActual : class, TExpected
        {
            Action<TExpected> dynamicCastAction =
                delegate(TExpected sourceParam)
                    {
                        CallAction(sourceParam, action);
                    };

            return dynamicCastAction;
        }


        /// <summary>
        /// A null action throws even when the parameter would not have matched.
        /// </summary>
        public static void CallAction<TExpected, TActual>(TExpected parameter, Action<TActual> action)
            where TExpected : class
            where TActual : class
        {
            if (action == null)
                throw new ArgumentNullException("action");

            TActual actual = parameter as TActual;

            if (actual != null)
                action(actual);
        }


        /// <summary>
        /// A mismatched or null parameter returns the default before the predicate is checked, so a
        /// null predicate throws only when the cast succeeds.
        /// </summary>
        public static bool CallFunction<TExpected, TActual>(TExpected parameter, Func<TActual, bool> predicate, bool defaultValue)
            where TExpected : class
            where TActual : class
        {
            TActual actual = parameter as TActual;

            if (actual == null)
                return defaultValue;

            if (predicate == null)
                throw new ArgumentNullException("predicate");

            return predicate(actual);
        }
    }
}
