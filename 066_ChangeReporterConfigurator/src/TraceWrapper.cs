/*
 * Wraps another IExpressionInvoker, writing the called method's name to the trace output before
 * passing each expression on unchanged.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;

sealed class TraceWrapper : IExpressionInvoker
{
    readonly IExpressionInvoker _inner;

    public TraceWrapper(IExpressionInvoker inner)
    {
        _inner = inner;
    }

    public void Invoke2(Expression<Action> expression)
    {
        TraceCall(expression);
        _inner.Invoke2(expression);
    }

    public T Invoke2<T>(Expression<Func<T>> expression)
    {
        TraceCall(expression);
        return _inner.Invoke2(expression);
    }

    void TraceCall<T>(Expression<T> expression)
    {
        // Only the method name is logged, read from the body as a method call; arguments are
        // neither evaluated nor traced.
        Trace.TraceInformation((expression.Body as MethodCallExpression).Method.Name);
    }
}
