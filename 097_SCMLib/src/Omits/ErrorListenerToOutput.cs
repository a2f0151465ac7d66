namespace SCMLib.Omits
{
	using SCMLib.ServerSessions;
	using SCMLib.ServerSessions.Listeners;
	using SCMLib.Streams.Util;

	/// <summary>
	/// Адаптер, приводящий выход к виду ошибки
	/// </summary>
	internal class ErrorListenerToOutput : IOutputConveyer<Error>
	{
		/// <summary>
		/// Слушатель ошибок
		/// </summary>
		private IErrorListener el;

		/// <summary>
		/// Инициализирует экземпляр класса ErrorListenerToOutput
		/// </summary>
		/// <param name="el">Слушатель ошибок</param>
		public ErrorListenerToOutput(IErrorListener el)
		{
			// Lets an error listener be used where an output conveyer is expected.
			this.el = el;
		}

		/// <summary>
		/// Записывает ошибку слушателю
		/// </summary>
		/// <param name="item">Ошибка</param>
		public void Write(Error item)
		{
			// Flush does nothing because Add hands each error over right away.
			this.el.Add(item);
		}

		/// <summary>
		/// Ничего не делает
		/// </summary>
		public void Flush()
		{
		}
	}
}
