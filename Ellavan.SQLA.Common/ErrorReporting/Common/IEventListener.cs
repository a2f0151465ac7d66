namespace Ellavan.SQLA.Common.ErrorReporting.Common
{
    public interface IEventListener
    {
        void WriteEvent(Event ev);
    }
}
