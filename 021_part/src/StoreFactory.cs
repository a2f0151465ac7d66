/// <summary>
/// Returns a new CallbackRegistry as the IMessagePresenter for T on every call.
/// </summary>
public static class StoreFactory
{
    public static IMessagePresenter<T> Create<T>()
    {
        var result = new CallbackRegistry<T>();
        return result;
    }
}
