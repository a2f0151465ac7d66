namespace Ellavan.Spa.Common
{
	/// <summary>
	/// The states a Task passes through: Created until Execute, then Running, then one of the three
	/// final states.
	/// </summary>
	public enum TaskStatus
	{
		Created,
		Running,
		RanToCompletion,
		Canceled,
		Faulted
	}
}
