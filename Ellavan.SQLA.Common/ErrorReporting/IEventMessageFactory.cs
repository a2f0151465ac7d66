using Ellavan.SQLA.Common.ErrorReporting.Common;

namespace Ellavan.SQLA.Common.ErrorReporting
{
    public interface IEventMessageFactory
    {
        string GetMessage(Event ev);
    }
}
