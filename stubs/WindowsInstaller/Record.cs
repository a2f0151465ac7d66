// Stand-in for the Windows Installer message record (Microsoft.Deployment.WindowsInstaller.Record):
// the text a custom action hands to Session.Message.
namespace Microsoft.Deployment.WindowsInstaller
{
    public class Record
    {
        public string FormatString { get; set; }
    }
}
