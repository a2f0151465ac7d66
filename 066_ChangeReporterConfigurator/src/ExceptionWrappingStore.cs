/*
 * Runs expression-wrapped actions by compiling and invoking them, passing any Hrx exception to
 * ConfigStoreException.Throw. Each call compiles the expression anew, and exceptions of other
 * types propagate unchanged.
 */
using System;
using System.Linq.Expressions;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;

//all actions wrapped in try-catch
sealed class ExceptionWrappingStore : IExpressionInvoker
{
    public void Invoke2(Expression<Action> action)
    {
        try
        {
            action.Compile()();
        }
        catch (Hrx hrx)
        {
            ConfigStoreException.Throw(hrx);
        }
    }

    public T Invoke2<T>(Expression<Func<T>> func)
    {
        T result;
        try
        {
            result = func.Compile()();
        }
        catch (Hrx hrx)
        {
            ConfigStoreException.Throw(hrx);
            result = default(T);
        }
        return result;
    }
}
