/*
 * Serves one of several prebuilt instances, chosen by a current context key that SetContext
 * switches. The constructor sets the initial context through SetContext, so an initial context
 * missing from the map throws ArgumentException.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Provider
{
    public class CustomizableContextInstanceProvider<C, T> : IProvider<T>
    {
        private readonly IDictionary<C, T> contextToInstanceMap;
        private C currentContext;

        public CustomizableContextInstanceProvider(IDictionary<C, T> contextToInstanceMap, C initalContext)
        {
            this.contextToInstanceMap = Throw.IfNullElseReturn(contextToInstanceMap, "contextToInstanceMap");
            this.SetContext(initalContext);
        }

        public T Get()
        {
            // The key was present when SetContext checked it; if it is later removed from the
            // shared map, this indexer throws KeyNotFoundException.
            return this.contextToInstanceMap[this.currentContext];
        }

        public void SetContext(C context)
        {
            ThrowIfMapNotContainsContext(context);

            this.currentContext = context;
        }

        private void ThrowIfMapNotContainsContext(C context)
        {
            if (!this.contextToInstanceMap.ContainsKey(context))
            {
                throw new System.ArgumentException(string.Format("Context '{0}' is not contained in context to instance map", context));
            }
        }
    }
}
