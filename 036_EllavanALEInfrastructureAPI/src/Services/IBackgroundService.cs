namespace Ellavan.ALE.Infrastructure.API.Services
{
    /// <summary>
    /// A component that works on its own beside the screens (it hooks the events it needs when it
    /// is built); the shell takes every one registered and holds it for its lifetime.
    /// </summary>
    public interface IBackgroundService
    {
    }
}
