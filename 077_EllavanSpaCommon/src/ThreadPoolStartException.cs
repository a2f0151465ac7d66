/*
 * An exception with only a parameterless constructor and no data of its own.
 */
using System;

namespace Ellavan.Spa.Common
{
	[Serializable]
	public sealed class ThreadPoolStartException : SystemException
	{
		public ThreadPoolStartException()
		{
		}
	}
}
