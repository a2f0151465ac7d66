using System;
using System.IO;
using System.Reflection;

namespace ELMLib
{
	public static class Helper
	{
		/// <summary>
		/// The folder the product's libraries (and ELMService.exe) are installed in.
		/// </summary>
		public static string GetLibDirectory()
		{
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		/// <summary>
		/// The scheduled task that collects a managed object's event logs.
		/// </summary>
		public static string GetScheduledTaskName(Guid moGuid)
		{
			return "ELM " + moGuid.ToString("B");
		}
	}
}
