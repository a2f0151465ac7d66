/// <summary>
/// Holds a single value and a separate flag; HasMore reports that flag as last set, not whether a
/// value exists.
/// </summary>
internal sealed class ValueSlot<T0> : IPeekable<T0>
{
	private T0 item;

	private bool migrated;

	public T0 Peek()
	{
		return item;
	}

	public void SetValue(T0 identityObject)
	{
		item = identityObject;
	}

	public bool HasMore()
	{
		return migrated;
	}

	public void SetIsSet(bool value)
	{
		migrated = value;
	}
}
