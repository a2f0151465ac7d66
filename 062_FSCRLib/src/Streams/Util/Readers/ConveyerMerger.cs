/*
 * Merges several input providers into one provider. Each provider is turned into an IReader, the
 * readers are merged by ReaderMerger, and the merged reader is wrapped back into a provider.
 * CreateInput just forwards to that wrapped provider.
 */
using System.Collections.Generic;
using Tracer = Ellavan.Utils.Tracer;

namespace FSCRLib.Streams.Util.Readers
{
	public class ConveyerMerger<T> : IInputProvider<T>
	{
		private IInputProvider<T> inputConveyer;

		public ConveyerMerger(ICollection<IInputProvider<T>> inputList, IComparer<T> comparer)
		{
			if (inputList == null)
				throw new System.ArgumentNullException("inputList");

			List<IReader<T>> readers = new List<IReader<T>>();
			foreach (IInputProvider<T> reader in inputList)
				readers.Add(new ConveyerToReader<T>(reader));

			this.inputConveyer = new ReaderToConveyer<T>(
				new ReaderMerger<T>(readers, comparer));
		}

		/// <summary>
		/// Builds the same chain as above, but ReaderMerger gets no comparer. A null list throws;
		/// an empty one is accepted.
		/// </summary>
		public ConveyerMerger(ICollection<IInputProvider<T>> inputList)
		{
			if (inputList == null)
				throw new System.ArgumentNullException("inputList");

			List<IReader<T>> readers = new List<IReader<T>>();
			foreach (IInputProvider<T> reader in inputList)
				readers.Add(new ConveyerToReader<T>(reader));

			this.inputConveyer = new ReaderToConveyer<T>(
				new ReaderMerger<T>(readers));
		}

		public IDisposableInputConveyer<T> CreateInput()
		{
			return inputConveyer.CreateInput();
		}
	}
}
