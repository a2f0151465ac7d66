/*
 * Runs a fixed list of inner filters as a single filter. On first use after Input or Output is
 * set, CheckState wraps the input conveyer with each filter in list order and the output conveyer
 * in reverse order, so reads and writes both pass through the filters in list order. Read, Write
 * and Flush then go through these chains.
 */
using System;
using System.Collections.Generic;
using FSCRLib.EventAnalysis.Streams;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	public class ChangeFilter<T> : Filter<T>
	{
		public ChangeFilter(ICollection<Filter<T>> filters)
		{
			this.filters.AddRange(filters);
		}

		public ChangeFilter(Filter<T> filter)
		{
			this.filters.Add(filter);
		}

		protected override InputConveyer<T> Input
		{
			get
			{
				return base.Input;
			}
			set
			{
				base.Input = value;
				// Clearing the flag makes the next Read, Write or Flush rebuild both chains around
				// the new conveyer.
				this._changed = false;
			}
		}

		protected override OutputConveyer<T> Output
		{
			get
			{
				return base.Output;
			}
			set
			{
				base.Output = value;
				this._changed = false;
			}
		}

		private void CheckState()
		{
			if (this._changed)
			{
				return;
			}
			this._inputConveyer = this.Input;
			foreach (Filter<T> filter in this.filters)
			{
				this._inputConveyer = filter.CreateInputConveyer(this._inputConveyer);
			}
			// Reversing builds the output chain from the last filter inward, so with filters f1
			// and f2 a write enters f1, then f2, then Output. The second Reverse restores the
			// original order.
			this.filters.Reverse();
			this._outputConveyer = this.Output;
			foreach (Filter<T> filter2 in this.filters)
			{
				this._outputConveyer = filter2.CreateOutputConveyer(this._outputConveyer);
			}
			this.filters.Reverse();
			this._changed = true;
		}

		protected override T Read()
		{
			this.CheckState();
			return this._inputConveyer.Read();
		}

		protected override void Write(T t)
		{
			this.CheckState();
			this._outputConveyer.Write(t);
		}

		protected override void Flush()
		{
			this.CheckState();
			this._outputConveyer.Flush();
		}

		protected override void Reset()
		{
		}

		private InputConveyer<T> _inputConveyer;

		private OutputConveyer<T> _outputConveyer;

		private List<Filter<T>> filters = new List<Filter<T>>();

		private bool _changed;
	}
}
