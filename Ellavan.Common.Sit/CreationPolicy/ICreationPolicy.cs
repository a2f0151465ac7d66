namespace Ellavan.Common.Sit.CreationPolicy
{
    public interface ICreationPolicy<out T>
    {
        T Create();
    }

    public interface ICreationPolicy<in TA, out T>
    {
        T Create(TA argument);
    }
}
