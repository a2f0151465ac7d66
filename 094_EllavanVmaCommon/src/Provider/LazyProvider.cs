using System;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.Vma.Common.Provider
{
    /// <summary>
    /// Runs the creation function on the first Get and returns the same stored value on every later
    /// call.
    /// </summary>
    public class LazyProvider<T> : IProvider<T>
    {
        private readonly Func<T> creationFunc;
        /// <summary>
        /// Kept apart from entity so that a null or default result still counts as created and the
        /// function is not run a second time.
        /// </summary>
        private bool isCreated = false;
        private T entity;

        /// <summary>
        /// Initializes a new instance of the <see cref="Ellavan.Vma.Common.Provider.LazyProvider`1"/> class.
        /// It takes entity creation function as constructor parameter.
        /// The creation state is stored separately, so a created entity may also be null.
        /// </summary>
        /// <param name="creationFunc">Creation func.</param>
        public LazyProvider(Func<T> creationFunc)
        {
            if (creationFunc == null)
            {
                throw new ArgumentNullException("creationFunc");
            }

            this.creationFunc = creationFunc;
        }
        

        /// <summary>
        /// Get entity specified in constructor
        /// </summary>
        /// <returns>The entity created by the creation function.</returns>
        public T Get()
        {
            if (!isCreated)
            {
                // If creationFunc throws, isCreated stays false and the next Get calls the
                // function again.
                this.entity = this.creationFunc();
                this.isCreated = true;
            }

            return this.entity;
        }
    }
}
