/*
 * Runs an action with a collector paths provider built from the registry, falling back to the
 * default data-path resolver if that construction throws.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.DataPathResolver;

namespace Ellavan.IUT.Library
{
	public static class CollectorPathsProviderHelper
	{
		/// <summary>
		/// The action runs with whichever provider was obtained. The original error is traced both
		/// before and after it, and the second trace is skipped if the action throws.
		/// </summary>
		public static void ExecuteAction(Action<ICollectorPathsProvider> action)
		{
			ICollectorPathsProvider pathsProvider;
			Exception primaryError = null;

			try
			{
				pathsProvider = CollectorPathsProviderBuilder.GetDataSourcePathProvider();
			}
			catch (Exception error)
			{
				Trace.TraceError("Can't initialize path provider:{0}", error);
				primaryError = error;
				pathsProvider = CollectorPathsProviderBuilder.GetDataSourceDefaultPathProvider();
			}

			action(pathsProvider);

			if (primaryError != null)
				Trace.TraceError("Can't initialize path provider:{0}", primaryError);
		}
	}

	public static class CollectorPathsProviderBuilder
	{
		public static ICollectorPathsProvider GetDataSourcePathProvider()
		{
			return new DefaultCollectorPathsProvider(RegistryDataPathResolver.CreateInstance());
		}

		public static ICollectorPathsProvider GetDataSourceDefaultPathProvider()
		{
			return new DefaultCollectorPathsProvider(DefaultDataPathResolver.Instance);
		}
	}
}
