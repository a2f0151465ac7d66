/*
 * Pauses for a number of seconds given as an int.
 */
namespace Ellavan.ALE.Infrastructure.API.Services
{
    public interface IDelayer
    {
        void Delay(int secondsTimeout);
    }
}
