/*
 * Lets callers display the application's shell with a single Show call.
 */
namespace Ellavan.ALE.Infrastructure.API.Application
{
    public interface IShell
    {
        void Show();
    }
}
