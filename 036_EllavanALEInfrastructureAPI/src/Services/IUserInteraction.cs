/*
 * Shows warnings, asks yes/no questions, lets the user pick a file by extension, and opens links.
 */
namespace Ellavan.ALE.Infrastructure.API.Services
{
    public interface IUserInteraction
    {
        void ShowWarning(string message);

        bool AskQuestion(string message);

        bool ChooseFile(string requiredExtension, out string path);

        void GoToLink(string link);
    }
}
