using SCMLib;

public static partial class AgentServiceSetup
{
	/// <summary>
	/// The name this agent's service is registered under (InstallHelper.RegisterService creates it as
	/// Globals.AgentServiceName); install and uninstall know this instance's service among the
	/// installed ones by it.
	/// </summary>
	private static string ExecutablePath
	{
		get { return Globals.AgentServiceName; }
	}
}
