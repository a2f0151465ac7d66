using System;

/// <summary>
/// Utility methods to help centralise and simplify exception handling logic.
/// </summary>
internal static class ExceptionExtensions
{
    /// <summary>
    /// Invokes the specified method, passing any thrown exception into the specified handler
    /// if the method fails.
    /// </summary>
    /// <param name="method">The method to execute.</param>
    /// <param name="handler">Method to invoke if an exception is thrown.</param>
    public static void Try(this Action method, Action<Exception> handler)
    {
        Exception exception = null;

        try
        {
            // Every exception, including fatal ones, goes to the handler and is not rethrown
            // unless the handler throws.
            method();
        }
        catch (Exception ex)
        {
            exception = ex;
            handler(exception);
        }
    }

    /// <summary>
    /// Invokes the specified method, passing any thrown exception into the specified handler
    /// if the method fails.
    /// </summary>
    /// <typeparam name="T">The type of the result of the called method.</typeparam>
    /// <param name="method">The method to invoke.</param>
    /// <param name="handler">Method to invoke if an exception is thrown.</param>
    /// <returns>The result of the method, or the default value if it failed.</returns>
    public static T Try<T>(this Func<T> method, Action<Exception> handler)
    {
        T result = default(T);
        Exception exception = null;

        try
        {
            // On failure the caller gets default(T), so a null or zero result cannot be told apart
            // from a handled exception.
            result = method();
        }
        catch (Exception ex)
        {
            exception = ex;
            // An exception thrown by the handler itself propagates to the caller.
            handler(exception);
            return default(T);
        }

        return result;
    }
}
