/// <summary>
/// Hands out an ICursor through GetCursor for walking its items.
/// </summary>
internal interface ICursorSource
{
	ICursor GetCursor();
}
