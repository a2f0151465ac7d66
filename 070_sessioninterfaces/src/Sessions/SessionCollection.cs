using System.Collections.Generic;
using System.Collections;
using sessioninterfaces.Collection;

namespace sessioninterfaces.Sessions
{
    /// <summary>
    /// Class <see cref="SessionCollection&lt;T&gt;"/> is base class for collection classes that used for
    /// store session data. It inherit <see cref="Collection&lt;T&gt;"/> class witch implement such functionality
    /// as sorting, filtering etc.
    /// </summary>
    public class SessionCollection<T> : Collection<T>
    {
        /// <summary>
        /// Override default method for return session list in C# style.
        /// </summary>
        /// <returns>Return default IEnumerator for List&lt;T&gt; to support foreach cycle.</returns>
        new public IEnumerator GetEnumerator()
        {
            // The non-generic enumerator hides the base one, so foreach over this type gives
            // object items unless it is cast.
            return base.GetEnumerator();
        }
    }
}
