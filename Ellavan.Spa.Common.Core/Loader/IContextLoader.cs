namespace Ellavan.Spa.Common.Loader
{
    /// <summary>
    /// Loads a value from the given context (a file name, a configuration node).
    /// </summary>
    public interface IContextLoader<in C, out T>
    {
        T Load(C context);
    }
}
