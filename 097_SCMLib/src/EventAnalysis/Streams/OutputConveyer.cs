/*
 * Generic sink interface with Write, Flush and Reset over items of type T.
 */
namespace SCMLib.EventAnalysis.Streams
{
    public interface OutputConveyer<T>
    {
        void Write(T t);

        void Flush();

        void Reset();
    }
}
