/*
 * Creates one instance per type on first request, through its private parameterless constructor
 * via reflection; a type without one fails on that first request.
 */
using System;
using System.Reflection;

internal class Singleton<T0> where T0 : class
{
	public static T0 GetInstance()
	{
		return InstanceHolder<T0>.GetInstance();
	}

	private sealed class InstanceHolder<T1> where T1 : class
	{
		private static readonly T1 instance = (T1)typeof(T1).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[0], new ParameterModifier[0]).Invoke(null);

		public static T1 GetInstance()
		{
			return instance;
		}
	}
}
