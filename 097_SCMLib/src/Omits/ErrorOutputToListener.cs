namespace SCMLib.Omits
{
	using System.Collections.Generic;
	
	using SCMLib.ServerSessions;
	using SCMLib.ServerSessions.Listeners;
	using SCMLib.Streams.Util;
	using SCMLib.Streams.Util.Writers;

	/// <summary>
	/// Адаптер, приводящий ошибку к выходу
	/// </summary>
	internal class ErrorOutputToListener : IErrorListener
	{
		/// <summary>
		/// Выход ошибок
		/// </summary>
		private IOutputConveyer<Error> errToOutput;

		/// <summary>
		/// Инициализирует экземпляр класса ErrorOutputToListener
		/// </summary>
		/// <param name="errToOutput">Выход ошибок</param>
		public ErrorOutputToListener(IOutputConveyer<Error> errToOutput)
		{
			this.errToOutput = errToOutput;
		}

		/// <summary>
		/// Создает, используя массив слушателей, композитный слушатель ошибок
		/// </summary>
		/// <param name="elArray">Массив слушателей ошибок</param>
		/// <returns>Композитный слушатель ошибок</returns>
		public static IErrorListener CreateCompositeErrorListener(params IErrorListener[] elArray)
		{
			IErrorListener el = null;
			List<IOutputConveyer<Error>> oArray = new List<IOutputConveyer<Error>>();

			foreach (IErrorListener i in elArray)
			{
				el = i;
				// Each listener is wrapped as an output, so the composite sends every error to all
				// of them in the order of the collection. An empty collection gives a listener
				// that drops errors.
				oArray.Add(new ErrorListenerToOutput(el));
			}

			return new ErrorOutputToListener(new CompositeOutput<Error>(oArray));
		}

		/// <summary>
		/// Добавить ошибку с конкретными параметрами
		/// </summary>
		/// <param name="item">Ошибка</param>
		public void Add(Error item)
		{
			this.errToOutput.Write(item);
			// Flushes after every error so it reaches the outputs at once instead of waiting in a
			// buffer.
			this.errToOutput.Flush();
		}
	}
}
