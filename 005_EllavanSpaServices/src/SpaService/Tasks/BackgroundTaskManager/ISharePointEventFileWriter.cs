/*
 * An event writer that also exposes its underlying file data set writer for TEvent.
 */
namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
   using Core.Audit;
   using Common.Data;

   public interface ISharePointEventFileWriter<TEvent, TCustomEvent> : ISharePointEventWriter<TEvent, TCustomEvent>
   {
      IFileDataSetWriter<TEvent> EventFileWriter { get; }
   }
}
