/*
 * Builds a stream of file-share modification events from one server's raw event log, and builds it
 * only when it is first read. SecurityEventAnalyzer keeps its inputs in a
 * SecurityEventAnalyzerInternals object and hands that object to each chains conveyer it creates.
 * On its first Read, a chains instance calls CreateParsedInput. That wraps the raw IEvent input in
 * a FileShareEventProducer and, when a filter is given, runs the producer through that filter.
 * Later reads pull from the conveyer built on that first call.
 */
using System;
using System.Windows.Forms;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util;
using Common;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.Properties;

namespace FSCRLib.EventAnalysis.FileShares
{
	internal class SecurityEventAnalyzer : IInputProvider<FileShareModifyEvent>
	{
		#region Private fields

		private SecurityEventAnalyzerInternals  data;

		#endregion

		#region Constructor

		public SecurityEventAnalyzer(IInputProvider<IEvent> input, IFilter<FileShareModifyEvent> filter, FSCRLib.ServerAnalysis.BaseNode currentServerItem)
        {
            this.data = new SecurityEventAnalyzerInternals(input, filter, currentServerItem);
        }

		#endregion

		#region IInputProvider<FileShareModifyEvent> Members

		public IDisposableInputConveyer<FileShareModifyEvent> CreateInput()
		{
			// Nothing is opened here; an instance disposed before any Read has no input to
			// release.
			return new chains(this.data);
		}

		#endregion

		private class SecurityEventAnalyzerInternals
		{
			public SecurityEventAnalyzerInternals(IInputProvider<IEvent> input, IFilter<FileShareModifyEvent> filter, FSCRLib.ServerAnalysis.BaseNode currentServerItem)
			{
				this.filter = filter;
				this.input = input;
				this.currentServerItem = currentServerItem;
			}

			/// <summary>
			/// Every call builds a new producer and filter pipeline, so each chains instance gets
			/// its own.
			/// </summary>
			public IDisposableInputConveyer<FileShareModifyEvent> CreateParsedInput()
			{
				FileShareEventProducer inputProvider = new FileShareEventProducer(input, currentServerItem);

				IInputProvider<FileShareModifyEvent>    eventInput;
				// With a null filter, every produced event passes straight through.
				if (filter != null)
				{
					eventInput = this.filter.CreateInputProvider(inputProvider);
				}
				else
				{
					eventInput = inputProvider;
				}
				return eventInput.CreateInput();
			}

			private IInputProvider<IEvent> input;
			private IFilter<FileShareModifyEvent> filter;
			private FSCRLib.ServerAnalysis.BaseNode currentServerItem;
		}

		private class chains : DisposableInputConveyer<FileShareModifyEvent>
		{
			#region Constructor

			public chains(SecurityEventAnalyzerInternals data)
			{
				this.data = data;
			}

			#endregion

			public override FileShareModifyEvent Read()
			{
				// Builds the pipeline on the first call and does nothing on later calls.
				CreateInput();
				return input.Read();
			}

			#region IDisposable Members

			protected override void Dispose(bool managed)
			{
				if (managed)
				{
					if (input != null)
					{
						input.Dispose();
					}
				}
			}

			#endregion

			#region Private fields

			/// <summary>
			/// Set only after CreateParsedInput returns, so if that call throws, the next Read
			/// tries again.
			/// </summary>
			bool initialized;

			private SecurityEventAnalyzerInternals		data;
			private IDisposableInputConveyer<FileShareModifyEvent> input;

			#endregion

			private void CreateInput()
			{
				if (initialized)
				{
					return;
				}
				input = data.CreateParsedInput();
				initialized = true;
			}
		}
	}
}
