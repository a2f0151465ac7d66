/*
 * Resolves data paths by passing both queries to a RegistryPathSource, which is built from
 * registry values read when each resolver is constructed.
 */
namespace Ellavan.Common.DataPathResolver
{
	public class RegistryDataPathResolver : IDataPathResolver
	{
		internal RegistryDataPathResolver()
		{
			// The registry is read once per instance, so later registry changes need a new
			// resolver.
			this.source = new RegistryPathSource(SystemHelpers.ReadRegistryValues());
		}

		/// <summary>
		/// Each call reads the registry again, because nothing is cached across calls.
		/// </summary>
		public static RegistryDataPathResolver CreateInstance()
		{
			return new RegistryDataPathResolver();
		}

		public string GetBaseDataPath()
		{
			string result = this.source.GetBaseDataPath();
			return result;
		}

		public string ResolveDataPath(string pathToResolve)
		{
			string result = this.source.ResolveDataPath(pathToResolve);
			return result;
		}

		private readonly RegistryPathSource source;
	}
}
