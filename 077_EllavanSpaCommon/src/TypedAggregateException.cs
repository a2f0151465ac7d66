/*
 * Holds exceptions of one type T in an AggregateException, with a typed read-only list kept beside
 * the base class's list. Each public constructor fills both from the same input, and the typed
 * InnerExceptions property hides the base property when used through this type.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    [Serializable]
    public class TypedAggregateException<T> : AggregateException
        where T : Exception
    {
        public TypedAggregateException()
            : this(string.Empty)
        {
        }

        public TypedAggregateException(string message)
            : base(message)
        {
            // An empty typed list keeps the property from being null.
            this.InnerExceptions = new ReadOnlyCollection<T>(new List<T>());
        }

        public TypedAggregateException(string message, Exception ex)
            : base(message, ex)
        {
            var list = new List<T>();
            // If ex is not a T, the typed list stays empty while the base still holds ex.
            T item = ex as T;
            if (item != null)
            {
                list.Add(item);
            }

            this.InnerExceptions = new ReadOnlyCollection<T>(list);
        }

        public TypedAggregateException(string message, IEnumerable<T> innerExceptions)
            : base(message, innerExceptions.Cast<Exception>())
        {
            // Copying into a new list means later changes to the caller's sequence do not appear
            // here.
            this.InnerExceptions = new ReadOnlyCollection<T>(innerExceptions.ToList());
        }

        public ReadOnlyCollection<T> InnerExceptions { get; private set; }

        protected TypedAggregateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only base state is written; the typed list is not stored.
            base.GetObjectData(info, context);
        }
    }
}
