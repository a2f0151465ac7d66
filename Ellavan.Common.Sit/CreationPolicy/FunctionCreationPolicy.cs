using System;

namespace Ellavan.Common.Sit.CreationPolicy
{
    /// <summary>
    /// Creates each object by calling the function it was given.
    /// </summary>
    public sealed class FunctionCreationPolicy<T> : ICreationPolicy<T>
    {
        private readonly Func<T> function;

        public FunctionCreationPolicy(Func<T> function)
        {
            this.function = function ?? throw new ArgumentNullException(nameof(function));
        }

        public T Create()
        {
            return function();
        }
    }

    public sealed class FunctionCreationPolicy<TA, T> : ICreationPolicy<TA, T>
    {
        private readonly Func<TA, T> function;

        public FunctionCreationPolicy(Func<TA, T> function)
        {
            this.function = function ?? throw new ArgumentNullException(nameof(function));
        }

        public T Create(TA argument)
        {
            return function(argument);
        }
    }

    public static class FunctionCreationPolicy
    {
        public static ICreationPolicy<T> Create<T>(Func<T> function)
        {
            return new FunctionCreationPolicy<T>(function);
        }

        public static ICreationPolicy<TA, T> Create<TA, T>(Func<TA, T> function)
        {
            return new FunctionCreationPolicy<TA, T>(function);
        }
    }
}
