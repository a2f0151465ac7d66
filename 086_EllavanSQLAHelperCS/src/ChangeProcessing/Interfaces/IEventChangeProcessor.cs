/*
 * Disposable processor that receives its event notifiers through Init and has a StartProcessing
 * call.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces {
	public interface IEventChangeProcessor : IDisposable {
		void Init(IEnumerable<IEventNotifier> eventCollectors);

		void StartProcessing();
	}
}
