/*
 * Performs the same flag check as FlagsFilter, but takes its options from a task info object.
 */
using FSCRLib.DatabaseManagement;
using FSCRLib.EventAnalysis.Streams;
using FSCRLib.TaskInfo;
using FSCRLib.TaskInfo.Version2;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	public class FlagsFilter2<T> : SimpleFilter<T>
	{
		public FlagsFilter2(CTaskInfo taskInfo)
		{
			this.taskInfoV2 = taskInfo;
		}

		protected override bool Filter(T t)
		{
			if (typeof(T) == typeof(FSChangeElem))
			{
				FSChangeElem fschangeElem = (FSChangeElem)((object)t);
				// ReportOptions is read from the task info on every call, so a change to it after
				// construction affects the next element.
				ReportOptions reportOptions = this.taskInfoV2.ReportOptions;
				return this.filter.FilterChangesByFlags(fschangeElem, reportOptions);
			}
			if (typeof(T) == typeof(FSAccessElem))
			{
				FSAccessElem fsaccessElem = (FSAccessElem)((object)t);
				ReportOptions reportOptions = this.taskInfoV2.ReportOptions;
				return this.filter.FilterAccessesByFlags(fsaccessElem, reportOptions);
			}
			// Element types other than change and access records always give false.
			return false;
		}

		protected override void Flush()
		{
			base.Output.Flush();
		}

		protected override void Reset()
		{
		}

		private CTaskInfo taskInfoV2;

		private ReportFilter filter = new ReportFilter();
	}
}
