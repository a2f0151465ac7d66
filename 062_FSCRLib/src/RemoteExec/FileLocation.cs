/*
 * Says whether a file sits on the local machine or on the target machine.
 */
namespace FSCRLib.RemoteExec
{
	public enum FileLocation
	{
		OnLocalMachine = 0,
		OnTargetMachine = 1,
	}
}
