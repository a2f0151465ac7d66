/// <summary>
/// The setup helper's fixed names: the agent service's program beside this one, the environment
/// variable of the common data folder, and the prefix an old service's display name gets.
/// </summary>
internal static class AppConst
{
	public const string DefServiceExeFileName = "Ellavan.WSA.AgentService.exe";

	public const string ProgramData = "ProgramData";

	public const string OldService = "Old ";
}
