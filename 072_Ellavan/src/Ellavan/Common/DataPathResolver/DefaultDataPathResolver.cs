/*
 * Provides one shared resolver for data paths. Its base directory comes from a resource string,
 * read once and with environment variables expanded. A data path is built by joining that base
 * with a relative path after that path gets a trailing separator.
 */
using System;
using System.IO;

namespace Ellavan.Common.DataPathResolver
{
	public class DefaultDataPathResolver : IDataPathResolver
	{
		private DefaultDataPathResolver()
		{
			// Expansion happens only here, so environment variables changed after the instance is
			// built are not seen.
			this.baseDataPath = Environment.ExpandEnvironmentVariables(ResourceStringLoader.GetString(1030563051));
		}

		public static DefaultDataPathResolver Instance
		{
			get 
			{ 
				return DefaultDataPathResolver.instance; 
			}
		}

		public string GetBaseDataPath()
		{
			string result = this.baseDataPath;
			return result;
		}

		public string ResolveDataPath(string pathToResolve)
		{
			// Path.Combine returns its second argument unchanged when that argument is rooted, so
			// an absolute path given here ignores the base.
			string result = Path.Combine(this.baseDataPath, SystemHelpers.EnsureTrailingSeparator(pathToResolve));
			return result;
		}

		private readonly string baseDataPath;

		/// <summary>
		/// The static initializer builds the single instance when the type is initialized, so every
		/// caller shares it.
		/// </summary>
		private static readonly DefaultDataPathResolver instance = new DefaultDataPathResolver();
	}
}
