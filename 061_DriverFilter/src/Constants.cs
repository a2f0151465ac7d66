/// <summary>
/// Names the service compares against.
/// </summary>
internal static class Constants
{
    /// <summary>
    /// The Windows kernel process, whose main module cannot be read.
    /// </summary>
    internal const string WINDOWS_PROCESS_NAME_MIRROR = "System";
}
