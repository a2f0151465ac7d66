namespace Ellavan.Spa.Common
{
    /// <summary>
    /// A value held by reference, so a visitor can set it for its caller.
    /// </summary>
    public class Reference<T>
    {
        public Reference(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
