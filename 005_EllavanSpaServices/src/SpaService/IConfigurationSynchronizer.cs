/*
 * Declares one parameterless, resultless Synchronize operation for implementers.
 */
namespace Ellavan.Spa.Services.SpaService
{
   public interface IConfigurationSynchronizer
   {
      void Synchronize();
   }
}
