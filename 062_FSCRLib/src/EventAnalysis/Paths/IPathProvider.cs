/*
 * Lets generic code read, replace and copy the path an item holds.
 */
namespace FSCRLib.EventAnalysis.Paths
{
    public interface IPathProvider<T>
    {
        string GetPath(T t);
        void SetPath(T t, string convertedPath);
        T Clone(T t);
    }
}
