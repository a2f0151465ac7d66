/*
 * Source of two events: CompleteEvent carrying ProcessEventArgs and CompleteCollect carrying
 * CompleteCollectEventArgs.
 */
using System;

using Ellavan.SQLA.Helper.CS.ChangeProcessing.Common;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces {
	public interface IEventCollector {
		event EventHandler<ProcessEventArgs> CompleteEvent;

		event EventHandler<CompleteCollectEventArgs> CompleteCollect;
	}
}
