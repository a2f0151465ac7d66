/*
 * Writer that discards every record; Flush and Dispose do nothing.
 */
namespace Ellavan.Spa.Common.Data
{
    public sealed class NullDataSetWriter<T> : IDataSetWriter<T>
    {
        public void AppendRecord(T record) { }
        public void Flush() { }
        public void Dispose() { }
    }
}
