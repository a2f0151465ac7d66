using System;
using System.Linq.Expressions;

namespace Ellavan.ALE.ViewModels.Common
{
    /// <summary>
    /// The name of the property a lambda reads, e.g. Reflector&lt;T&gt;.Name(_ =&gt; _.UserName) gives
    /// "UserName".
    /// </summary>
    public static class Reflector<T>
    {
        public static string Name<TProperty>(Expression<Func<T, TProperty>> property)
        {
            var body = property.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
