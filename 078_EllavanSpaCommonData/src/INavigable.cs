namespace Ellavan.Spa.Common.Data
{
	public interface INavigable<TPosition>
	{
		/// <summary>
		/// Position values come from GetPosition and are passed back to SetPosition.
		/// </summary>
		TPosition GetPosition();

		void SetPosition(TPosition position);

		/// <summary>
		/// set position on beginning
		/// </summary>
		void MoveToBegin();

		/// <summary>
		/// set position on eof
		/// </summary>
		void MoveToEnd();
	}
}
