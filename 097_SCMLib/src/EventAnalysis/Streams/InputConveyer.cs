/*
 * Generic source interface with Read, Reset and Close over items of type T.
 */
namespace SCMLib.EventAnalysis.Streams
{
    public interface InputConveyer<T>
    {
        T Read();

        void Reset();

        void Close();
    }
}
