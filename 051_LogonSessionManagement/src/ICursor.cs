/// <summary>
/// Resettable forward cursor: MoveNext advances, and Current returns the item untyped.
/// </summary>
internal interface ICursor
{
	bool MoveNext();
	object Current();
	void Reset();
}
