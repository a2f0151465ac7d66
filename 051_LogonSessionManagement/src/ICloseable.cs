/// <summary>
/// Object that can be closed; ITypedCursor combines it with ICursor.
/// </summary>
internal interface ICloseable
{
	void Close();
}
