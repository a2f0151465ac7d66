/*
 * Wraps another IExpressionInvoker so that each call runs inside a lock. Because Locker is static,
 * every instance shares it, so calls through any LockedConfigStore are serialized against all the
 * others, not just within one instance.
 */
using System;
using System.Linq.Expressions;

//make all actions thread safe with lock object
sealed class LockedConfigStore : IExpressionInvoker
{
    private IExpressionInvoker _originalProcessor;

    public LockedConfigStore(IExpressionInvoker originalProcessor)
    {
        _originalProcessor = originalProcessor;
    }

    private static readonly Object Locker = new Object();

    public void Invoke2(Expression<Action> action)
    {
        lock (Locker)
        {
            _originalProcessor.Invoke2(action);
        }
    }

    public T Invoke2<T>(Expression<Func<T>> func)
    {
        lock (Locker)
        {
            return _originalProcessor.Invoke2(func);
        }
    }
}
