/*
 * Plugs into data contract serialization so that deserialized objects can be swapped for objects
 * of another type. AddContextCreator keys each creation policy by its source type and wraps it in
 * an adapter that works on object, so policies of any pair of types fit in one dictionary.
 * GetDeserializedObject then looks up each deserialized object by its runtime type and returns the
 * policy's result, or the object unchanged when no policy matches. Serialization and type mapping
 * pass through untouched, and types added with AddKnownType are reported as known custom data
 * types.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Common.Data
{
	internal sealed class AuditDataContractSurrogate : IDataContractSurrogate
	{
		private readonly IDictionary<Type, IContextCreationPolicy<object, object>> _surrogates =
			new Dictionary<Type, IContextCreationPolicy<object, object>>();

		private readonly HashSet<Type> _knownTypes = new HashSet<Type>();

		public void AddContextCreator<TSource, TDest>(IContextCreationPolicy<TDest, TSource> policy)
		{
			_surrogates.AddOrUpdate(typeof(TSource), new SurrogateAdapter<TDest, TSource>(policy));
		}

		/// <summary>
		/// Erases the policy's generic types; Create casts the incoming object to T1, which holds
		/// because the adapter is only found through the key typeof(T1).
		/// </summary>
		private sealed class SurrogateAdapter<T0, T1> : IContextCreationPolicy < object, object >
		{
			private readonly IContextCreationPolicy<T0, T1> _policy;

			public SurrogateAdapter(IContextCreationPolicy<T0, T1> policy)
			{
				_policy = policy;
			}

			public object Create(object source)
			{
				return CreatePolicyResult((T1)source);
			}

			private T0 CreatePolicyResult(T1 source)
			{
				return _policy.Create(source);
			}
		}

		public void AddKnownType(Type knownType)
		{
			_knownTypes.Add(knownType);
		}

		public Type GetDataContractType(Type type)
		{
			return type;
		}

		public object GetObjectToSerialize(object input, Type targetType)
		{
			return input;
		}

		public object GetDeserializedObject(object obj, Type targetType)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}

			// Matching is on the exact runtime type, so an instance of a subclass of a registered
			// source type gets no surrogate; a missing entry yields null and the object is
			// returned as is.
			var surrogate = _surrogates.TryGetValue(obj.GetType(), null);

			return surrogate == null ? obj : surrogate.Create(obj);
		}

		public object GetCustomDataToExport(MemberInfo memberInfo, Type dataContractType)
		{
			return null;
		}

		public object GetCustomDataToExport(Type clrType, Type dataContractType)
		{
			return null;
		}

		public void GetKnownCustomDataTypes(Collection<Type> customDataTypes)
		{
			customDataTypes.Assign(_knownTypes);
		}

		public Type GetReferencedTypeOnImport(string name, string ns, object customData)
		{
			return null;
		}

		public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration typeDeclaration, CodeCompileUnit compileUnit)
		{
			return typeDeclaration;
		}
	}
}
