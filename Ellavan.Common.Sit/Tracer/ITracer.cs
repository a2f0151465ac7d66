namespace Ellavan.Common.Sit.Tracer
{
    public interface ITracer
    {
        void Error(string message);

        void Warning(string message);

        void Info(string message);

        void Debug(string message);
    }
}
