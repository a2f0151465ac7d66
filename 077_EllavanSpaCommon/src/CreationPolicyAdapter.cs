/*
 * Adapters that turn plain delegates into the creation-policy interfaces, with one class for each
 * number of context arguments from zero to eight, plus a variant that also forwards deletion. Each
 * Create call invokes the stored delegate with its arguments and returns what it returns, so the
 * delegate alone decides whether callers get a fresh or a shared object. No constructor checks for
 * null, so a null delegate shows up as a NullReferenceException on the first Create or Delete.
 */
using System;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// In the zero-argument form the delegate is fixed at construction, because the field is
    /// readonly.
    /// </summary>
    public class CreationPolicyAdapter<T> : ICreationPolicy<T>
    {
        public CreationPolicyAdapter(Func<T> factoryMethod)
        {
            this.factory = factoryMethod;
        }

        /// <summary>
        /// Runs the delegate on every call and caches nothing, so () =&gt; new List&lt;int&gt;()
        /// yields a new list each time, while () =&gt; shared returns the same object.
        /// </summary>
        public T Create()
        {
            return this.factory();
        }

        private readonly Func<T> factory;
    }

    /// <summary>
    /// Unlike the zero-argument form, the context adapters let the delegate be swapped after
    /// construction.
    /// </summary>
    public class ContextCreationPolicyAdapter<T, TContext> : IContextCreationPolicy<T, TContext>
    {
        public ContextCreationPolicyAdapter(Func<TContext, T> factoryMethod)
        {
            this.FactoryMethod = factoryMethod;
        }

        /// <summary>
        /// A delegate assigned here is used from the next Create call on; a swap that races a
        /// Create call runs either the old or the new delegate.
        /// </summary>
        public Func<TContext, T> FactoryMethod { get; set; }

        /// <summary>
        /// Passes the context through unchanged: a delegate s =&gt; s.Length given the context
        /// "abc" returns 3.
        /// </summary>
        public T Create(TContext context)
        {
            return this.FactoryMethod(context);
        }
    }

    public class ContextCreationPolicyAdapter<T, TContext1, TContext2> : IContextCreationPolicy<T, TContext1, TContext2>
    {
        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, T> factoryMethod)
        {
            this.FactoryMethod = factoryMethod;
        }

        public Func<TContext1, TContext2, T> FactoryMethod { get; set; }

        /// <summary>
        /// Arguments reach the delegate in declaration order, so context1 binds to the delegate's
        /// first parameter; the same holds for every arity below.
        /// </summary>
        public T Create(TContext1 context1, TContext2 context2)
        {
            return FactoryMethod(context1, context2);
        }
    }

    public class ContextCreationPolicyAdapter<T, TContext1, TContext2, TContext3>
        : IContextCreationPolicy<T, TContext1, TContext2, TContext3>
    {
        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, TContext3, T> factoryMethod)
        {
            this.FactoryMethod = factoryMethod;
        }

        public Func<TContext1, TContext2, TContext3, T> FactoryMethod { get; set; }

        public T Create(TContext1 context1, TContext2 context2, TContext3 context3)
        {
            return FactoryMethod(context1, context2, context3);
        }
    }

    public class ContextCreationPolicyAdapter<T, TContext1, TContext2, TContext3, TContext4>
        : IContextCreationPolicy<T, TContext1, TContext2, TContext3, TContext4>
    {
        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, TContext3, TContext4, T> factoryMethod)
        {
            this.FactoryMethod = factoryMethod;
        }

        public Func<TContext1, TContext2, TContext3, TContext4, T> FactoryMethod { get; set; }

        public T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4)
        {
            return FactoryMethod(context1, context2, context3, context4);
        }
    }

    public class ContextCreationPolicyAdapter<T, TContext1, TContext2, TContext3, TContext4, TContext5>
        : IContextCreationPolicy<T, TContext1, TContext2, TContext3, TContext4, TContext5>
    {
        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, TContext3, TContext4, TContext5, T> factoryMethod)
        {
            this.FactoryMethod = factoryMethod;
        }

        public Func<TContext1, TContext2, TContext3, TContext4, TContext5, T> FactoryMethod { get; set; }

        public T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4, TContext5 context5)
        {
            return FactoryMethod(context1, context2, context3, context4, context5);
        }
    }

    /// <summary>
    /// In the six-context form, Create forwards all six arguments in order and adds no behaviour
    /// beyond the delegate call.
    /// </summary>
    public class ContextCreationPolicyAdapter<T, TContext1, TContext2, TContext3, TContext4, TContext5, TContext6>
        : IContextCreationPolicy<T, TContext1, TContext2, TContext3, TContext4, TContext5, TContext6>
    {
        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, T> factoryMethod)
        {
            this.FactoryMethod = factoryMethod;
        }

        public Func<TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, T> FactoryMethod { get; set; }

        public T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4, 
                        TContext5 context5, TContext6 context6)
        {
            return FactoryMethod(context1, context2, context3, context4, context5, context6);
        }
    }

    public class ContextCreationPolicyAdapter<T, TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7>
        : IContextCreationPolicy<T, TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7>
    {
        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7, T> factoryMethod)
        {
            this.FactoryMethod = factoryMethod;
        }

        public Func<TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7, T> FactoryMethod { get; set; }

        public T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4,
                        TContext5 context5, TContext6 context6, TContext7 context7)
        {
            return FactoryMethod(context1, context2, context3, context4, context5, context6, context7);
        }
    }

    /// <summary>
    /// Eight-context form; it relies on the Func with eight inputs from Ellavan.Spa.Common.Func,
    /// since .NET 3.5 defines Func only up to four.
    /// </summary>
    public class ContextCreationPolicyAdapter<T, TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7, TContext8>
        : IContextCreationPolicy<T, TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7, TContext8>
    {
        public ContextCreationPolicyAdapter(Func<TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7, TContext8, T> factoryMethod)
        {
            this.FactoryMethod = factoryMethod;
        }

        public Func<TContext1, TContext2, TContext3, TContext4, TContext5, TContext6, TContext7, TContext8, T> FactoryMethod { get; set; }

        public T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4,
                        TContext5 context5, TContext6 context6, TContext7 context7, TContext8 context8)
        {
            return FactoryMethod(context1, context2, context3, context4, context5, context6, context7, context8);
        }
    }

    /// <summary>
    /// Pairs the inherited creation delegate with a delete delegate, so that IFactory covers both
    /// creating and removing an object; the base class owns the create side.
    /// </summary>
    public class FactoryAdapter<T> : CreationPolicyAdapter<T>, IFactory<T>
    {
        /// <summary>
        /// Delete calls this with the object to remove; what deletion means is left entirely to
        /// this delegate.
        /// </summary>
        private readonly Action<T> deleteMethod;

        public FactoryAdapter(Func<T> factoryMethod, Action<T> deleteMethod)
            : base(factoryMethod)
        {
            this.deleteMethod = deleteMethod;
        }

        /// <summary>
        /// Forwards the object as given, null included, and makes no check that it came from this
        /// factory's Create.
        /// </summary>
        public void Delete(T obj)
        {
            deleteMethod(obj);
        }
    }
}
