/*
 * Two creation strategies: CreateNoCopy returns the same instance, and CreateClone returns the
 * source's Clone result.
 */
namespace Ellavan.Spa.Common
{
    public static class CreateStrategy
    {
        public static T CreateNoCopy<T>(T source)
        {
            return source;
        }

        public static T CreateClone<T>(T source) where T : ICloneable<T>
        {
            return source.Clone();
        }
    }
}
