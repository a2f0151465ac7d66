/// <summary>
/// Builds a transfer object for a named component type, optionally passing a reader argument.
/// </summary>
public interface ITransferObjectProvider
{
    object GetTransferObject(string componentTypeName);

    object GetTransferObject(string componentTypeName, object argument);
}
