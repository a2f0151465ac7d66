/*
 * Mutable holder for an optional struct value; the parameterless constructor leaves it empty, and
 * HasValue reports whether Value is set.
 */
using System;

namespace Ellavan.Spa.Common
{
    public class ContextWrapper<T> where T : struct
    {
        public ContextWrapper()
        {
            Value = null;
        }

        public ContextWrapper(T value)
        {
            Value = value;
        }

        public bool HasValue
        {
            get
            {
                return Value.HasValue;
            }
        }

        public Nullable<T> Value { get; set; }
    }
}
