using System;

internal static class AssemblyInfo
{
	public static Version GetVersion()
	{
		return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
	}
}
