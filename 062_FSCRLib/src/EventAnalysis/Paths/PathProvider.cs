/*
 * Base for the path accessors used by PathHelper: subclasses read and write the path, and Clone
 * defaults to Funcs.DeepCopy.
 */
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Paths
{
	internal abstract class PathProvider<T> : IPathProvider<T>
	{
		public virtual T Clone(T instance)
		{
			return Funcs.DeepCopy<T>(instance);
		}

		public abstract string GetPath(T instance);

		public abstract void SetPath(T instance, string path);
	}
}
