/*
 * Maps an agent host session id to a data directory: it looks up the product name or code in a
 * ProductRegistry it creates itself, then resolves that through the injected IDataPathResolver.
 * Its own resolver members pass straight through.
 */
using System;
using Ellavan.Common.DataPathResolver;
using Ellavan.PEA.Library;

internal sealed class CollectorPathProvider : ICollectorPathsProvider, IDataPathResolver
{
	public CollectorPathProvider(IDataPathResolver dataPathResolver)
	{
		this.productRegistry = new ProductRegistry();
		this.dataPathResolver = dataPathResolver;
	}

	public string GetLogsPath(Guid agentHostSessionId)
	{
		// Stays null when the registry yields no name, so callers must handle a null logs path.
		string result = null;
		string text = this.productRegistry.GetProductName(agentHostSessionId);
		if (!string.IsNullOrEmpty(text))
		{
			result = this.dataPathResolver.ResolveDataPath(text);
		}
		return result;
	}

	public string GetShortTermPath(Guid agentHostSessionId)
	{
		string result = null;
		string text = this.productRegistry.GetProductCode(agentHostSessionId);
		if (!string.IsNullOrEmpty(text))
		{
			result = this.dataPathResolver.ResolveDataPath(text);
		}
		return result;
	}

	public string GetBaseDataPath()
	{
		return this.dataPathResolver.GetBaseDataPath();
	}

	public string ResolveDataPath(string path)
	{
		return this.dataPathResolver.ResolveDataPath(path);
	}

	private readonly IDataPathResolver dataPathResolver;

	private readonly ProductRegistry productRegistry;
}
