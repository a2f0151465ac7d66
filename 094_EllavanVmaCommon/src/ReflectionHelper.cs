using System;
using System.Linq;
using System.Reflection;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Static helpers that reach non-public instance members by name through reflection and report
    /// a missing member as InvalidOperationException.
    /// </summary>
    public class ReflectionHelper
    {
        /// <summary>
        /// Gets the non-public field value of an object.
        /// </summary>
        /// <param name="target">The object in which the field is declared.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="targetType">Type of the object in which the field must be present.</param>
        /// <returns>Field value</returns>
        public static object GetNonPublicInstanceFieldValue(object target, string fieldName, Type targetType)
        {
            if (target == null) throw new ArgumentNullException("target");
            if (targetType == null) throw new ArgumentNullException("targetType");
            if (fieldName == null) throw new ArgumentNullException("fieldName");

            // The search uses targetType, not target.GetType(), and with these flags private
            // fields declared on a base class are not found, so the caller must pass the type that
            // declares the field.
            var fieldInfo = targetType.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (fieldInfo == null)
            {
                // Throwing here instead of returning null means a null result from this method
                // always comes from the field's own value.
                throw new InvalidOperationException(string.Format("Field '{0}' not found in type '{1}'", fieldName, targetType));
            }
            return fieldInfo.GetValue(target);
        }

        /// <summary>
        /// Sets the value of a non-public field in an object.
        /// </summary>
        /// <param name="target">The object in which the field is declared.</param>
        /// <param name="fieldName">Name of the field to set.</param>
        /// <param name="newFieldValue">New field value.</param>
        /// <param name="targetType">Type of the object in which the field is declared.</param>
        public static void SetNonPublicInstanceFieldValue(object target, string fieldName, object newFieldValue, Type targetType)
        {
            if (target == null) throw new ArgumentNullException("target");
            if (targetType == null) throw new ArgumentNullException("targetType");
            if (fieldName == null) throw new ArgumentNullException("fieldName");

            var fieldInfo = targetType.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (fieldInfo == null)
            {
                throw new InvalidOperationException(string.Format("Field '{0}' not found in type '{1}'", fieldName, targetType));
            }

            // SetValue throws ArgumentException when newFieldValue cannot be assigned to the
            // field's type.
            fieldInfo.SetValue(target, newFieldValue);
        }

        /// <summary>
        /// Invokes the non-public instance method on an object.
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="methodArguments">The method arguments.</param>
        /// <param name="targetType">Object type to use for searching the method.</param>
        /// <returns>Method execution results</returns>
        public static object InvokeNonPublicInstanceNonOverloadedMethod(object target, string methodName,
            object[] methodArguments, Type targetType)
        {
            if (target == null) throw new ArgumentNullException("target");
            if (methodName == null) throw new ArgumentNullException("methodName");
            if (targetType == null) throw new ArgumentNullException("targetType");

            // A lookup by name alone throws AmbiguousMatchException when several overloads share
            // the name, which is why this helper is limited to non-overloaded methods.
            var methodInfo = targetType.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (methodInfo == null)
            {
                throw new InvalidOperationException(string.Format("Method '{0}' not found in type '{1}'", methodName, targetType));
            }

            // An exception thrown inside the invoked method reaches the caller wrapped in
            // TargetInvocationException; a null methodArguments fits a parameterless method.
            return methodInfo.Invoke(target, methodArguments);
        }

        /// <summary>
        /// Retrieves all the derived types from the given base type.
        /// </summary>
        /// <param name="baseType">The base type of the derived types to retrieve.</param>
        /// <returns>An array of type instances which derive from the given base type.</returns>
        public static Type[] GetAllDevirvedTypes(Type baseType)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }

            // Only the assembly that declares baseType is scanned, so derived types in other
            // assemblies are not returned. baseType itself is excluded, but abstract classes and
            // interfaces assignable to it are included.
            return (from type in GetTypesFromAssembly(GetAssemblyFromType(baseType))
                    where type != baseType && baseType.IsAssignableFrom(type)
                    select type).ToArray();
        }

        private static Assembly GetAssemblyFromType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return Assembly.GetAssembly(type);
        }

        private static Type[] GetTypesFromAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
            // loaded.
            return assembly.GetTypes();
        }
    }
}
