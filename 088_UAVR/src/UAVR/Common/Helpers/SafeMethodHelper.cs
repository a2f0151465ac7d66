/*
 * Runs an action with one argument and returns true; if it throws, the exception goes to the
 * handler and false is returned instead.
 */
using System;

namespace UAVR.Common.Helpers
{
    public static class SafeMethodHelper 
    {
        public static bool DoSafe<T>(Action<T> action, T arg, Action<Exception> exceptionHandler)
        {
            try
            {
                action(arg);
                return true;
            }
            catch (Exception e)
            {
                exceptionHandler(e);
                return false;
            }
        }
    }
}
