/*
 * Paired streaming contracts: OutputConveyer writes, flushes and resets items, and InputConveyer
 * reads, resets and closes.
 */
namespace FSCRLib.EventAnalysis.Streams
{
    public interface OutputConveyer<T>
    {
        void Write(T t);
        void Flush();
        void Reset();
    }

    public interface InputConveyer<T>
    {
        T Read();
        void Reset();
        void Close();
    }
}
