/*
 * Resolves a component type by its full name across the loaded assemblies, gets a matching generic
 * reader from the reader factory, calls the reader's GetComponents and stores the result in a
 * ComponentsTransferObject built for that type. Reflection is used throughout because the
 * component type is known only at run time. Exceptions raised while the reader is being created or
 * read are caught and recorded in the transfer object instead of being passed on. A type-name
 * lookup failure happens before the try block, so it still reaches the caller.
 */
using System;
using System.Linq;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Remoting;


namespace Ellavan.ALE.Executor
{
    public class TransferObjectProvider : ITransferObjectProvider
    {
        /// <summary>
        /// The factory is kept for the provider's whole lifetime and is not checked for null.
        /// </summary>
        public TransferObjectProvider(IComponentReaderFactory readerFactory)
        {
            m_ReaderFactory = readerFactory;
        }

        #region ITransferObjectProvider
        public object GetTransferObject(string componentTypeName)
        {
            // A null argument makes InvokeComponentReader choose the parameterless Create
            // overload.
            return GetTransferObject(componentTypeName, null);
        }

        public object GetTransferObject(string componentTypeName, object argument)
        {
            object result = null;
            Logger.Debug($"Executing: {componentTypeName}");

            dynamic transferObject;
            // ResolveTypeByName throws ArgumentException for an unknown name; that exception is
            // not recorded in the transfer object.
            Type componentType = AssemblyTypeLocator.ResolveTypeByName(componentTypeName);
            {
                // Built before reading starts, so an error can still be returned in an object of
                // the right generic type.
                transferObject = GetTransferObjectInstance(componentType);
                try
                {
                    result = InvokeComponentReader(componentType, argument);

                    // Components is set only on success; after an error it keeps its default
                    // value.
                    SetTransferObjectProperty(transferObject, result, "Components");
                }
                catch (Exception ex)
                {
                    string errorDescription = ex.ToString();   //full error type and stack track

                    Logger.Debug(errorDescription);

                    // IsUnhandledError is set only when the chain holds no ALE exception; for an ALE
                    // exception only Error and ErrorTrace are filled.
                    if (ex.ExtractAleException() == null)
                    {
                        transferObject.IsUnhandledError = true;
                    }

                    Exception deepestException = ex.ExtractLowestException();  //getting root of the exception chain

                    // Error holds the root cause message, while ErrorTrace keeps the full chain
                    // with stack traces.
                    transferObject.Error = deepestException.Message;
                    transferObject.ErrorTrace = errorDescription;
                }
            }
            return transferObject;
        }
        #endregion

        private static object GetTransferObjectInstance(Type type)
        {
            // For a component type Foo this builds ComponentsTransferObject<Foo>, which needs a
            // public parameterless constructor for GetConstructor to find.
            Type tType = typeof(ComponentsTransferObject<>).MakeGenericType(new Type[] { type });
            return tType.GetConstructor(Type.EmptyTypes).Invoke(null);
        }

        private static void SetTransferObjectProperty(object transferObject, object val, string propertyName)
        {
            // The property is looked up by name at run time, so renaming Components in the
            // transfer object type breaks this call at run time, not at compile time.
            transferObject.GetType().GetProperty(propertyName).SetValue(transferObject, val);
        }

        private object InvokeComponentReader(Type componentType, object argument)
        {
            const string methodName = "Create";
            object componentReader;
            {
                if (argument == null)
                    componentReader = m_ReaderFactory.GetType().GetMethod(methodName, Type.EmptyTypes)  //requires reflection to avoid compiler errors for non-matching type arguments count
                                                 .MakeGenericMethod(new Type[] { componentType })
                                                 .Invoke(m_ReaderFactory, new object[] { });
                else
                {
                    // The argument's run-time type is used as the second type argument, so an
                    // instance of a derived class Bar gives Create<Foo, Bar>, not the base type.
                    Type argType = argument.GetType();
                    // Single requires exactly one public Create overload that takes parameters;
                    // adding a second one makes this throw.
                    componentReader = m_ReaderFactory.GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                        .Single(method => method.Name.IsEqual(methodName) && method.GetParameters().Any())
                                                     .MakeGenericMethod(new Type[] { componentType, argType })
                                                     .Invoke(m_ReaderFactory, new object[] { argument });
                }
            }

            try
            {
                // GetComponents is looked up by name and called with no parameters; its return
                // value becomes the transfer object's Components.
                return componentReader.GetType().GetMethod("GetComponents").Invoke(componentReader, new object[] { });
            }
            finally
            {
                // Runs even when GetComponents throws, so every reader that was created is
                // released.
                m_ReaderFactory.Release(componentReader);
            }
        }

        private readonly IComponentReaderFactory m_ReaderFactory;
    }
}
