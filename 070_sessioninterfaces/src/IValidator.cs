namespace sessioninterfaces
{
    /// <summary>
    /// Returns false when the item is invalid and puts the reason in errorText.
    /// </summary>
    public interface IValidator<T>
    {
        bool Validate(T item, out string errorText);
    }
}
