/*
 * Reads the current or initial SIT instance manager status and sets a new state.
 */
namespace Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager
{
   using Ellavan.Spa.Services.Interfaces.StateInTime;

   public interface ISitInstanceManagerStatusProvider
   {
      SitInstanceManagerStatus GetState();

      SitInstanceManagerStatus GetInitialState();

      void SetState(InstanceTaskStates state);
   }
}
