/*
 * Declares internal interfaces for node handling, disposal and expression invocation, plus an
 * enumerable/enumerator pair whose generic forms extend the non-generic ones.
 */
using Ellavan.AuditCore;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

internal interface INodeHandler
{

    void Handle(IACNode node);
}

internal interface IDisposableHandle
{
    void Dispose();
}

internal interface IGenericEnumerable<T0> : INonGenericEnumerable
{
    IGenericEnumerator<T0> GetEnumerator();
}

internal interface IExpressionInvoker
{
    void Invoke2(Expression<Action> expression);
    T Invoke2<T>(Expression<Func<T>> expression);
}

internal interface INonGenericEnumerable
{
    INonGenericEnumerator GetNonGenericEnumerator();
}

internal interface IGenericEnumerator<T0> : INonGenericEnumerator, IDisposableHandle
{

    /// <summary>
    /// new hides the object-returning Current inherited from INonGenericEnumerator with a typed
    /// Current.
    /// </summary>
    [SpecialName]
    new T0 Current();
}

internal interface INonGenericEnumerator
{
    bool MoveNext();

    object Current();
    void Reset();
}
