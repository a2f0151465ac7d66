/*
 * Maps a service type to the HostParameters used to host it.
 */
namespace Ellavan.Spa.Services.SpaService
{
   using System;

   internal interface IServiceParametersProvider
   {
      HostParameters GetParameters(Type serviceType);
   }
}
