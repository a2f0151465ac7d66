/*
 * Adapts a generic event stream into a stream of share-modify events for one node, keeping only
 * Windows Server 2008 share events. Each CreateInput call opens a new underlying input and wraps
 * it in a conveyer that owns it.
 */
using FSCRLib.Streams.Util;
using FSCRLib.ServerAnalysis;
namespace FSCRLib.EventAnalysis.FileShares
{
	internal class FileShareEventProducer : IInputProvider<FileShareModifyEvent>
	{
		private IInputProvider<IEvent> eventProvider;
		private BaseNode node;
		public FileShareEventProducer(IInputProvider<IEvent> eventProvider, BaseNode node)
		{
			this.eventProvider = eventProvider;
			this.node = node;
		}
		public IDisposableInputConveyer<FileShareModifyEvent> CreateInput()
		{
			IDisposableInputConveyer<IEvent> input = this.eventProvider.CreateInput();
			return new FileShareEventProducer.Conveyer(input, this.node);
		}
		private sealed class Conveyer : DisposableInputConveyer<FileShareModifyEvent>
		{
			private IDisposableInputConveyer<IEvent> input;
			private BaseNode node;
			public Conveyer(IDisposableInputConveyer<IEvent> input, BaseNode node)
			{
				this.input = input;
				this.node = node;
			}
			public override FileShareModifyEvent Read()
			{
				while (true)
				{
                    // A null read ends the stream. Events of other types are skipped by looping,
                    // so one call may consume many events.
                    IEvent nextEvent = this.input.Read();
					if (nextEvent == null)
					{
						return null;
					}
					W2k8FileShareModifyEvent w2k8FileShareModifyEvent = nextEvent as W2k8FileShareModifyEvent;
					if (w2k8FileShareModifyEvent != null)
					{
						return new FileShareModifyEvent(this.node, w2k8FileShareModifyEvent);
					}
				}
			}
			protected override void Dispose(bool disposing)
			{
				// The wrapped input is disposed only on explicit disposal, since this conveyer
				// owns it.
				if (disposing && this.input != null)
				{
					this.input.Dispose();
				}
			}
		}
	}
}
