/*
 * Applies the report option flags to change or access records by handing them to a ReportFilter,
 * choosing the check by element type. For any other type, Filter returns false.
 */
using FSCRLib.DatabaseManagement;
using FSCRLib.EventAnalysis.Streams;
using FSCRLib.TaskInfo;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	public class FlagsFilter<T> : SimpleFilter<T>
	{
		public FlagsFilter(ReportOptions flags)
		{
			this.taskInfo = flags;
		}

		protected override bool Filter(T t)
		{
			if (typeof(T) == typeof(FSChangeElem))
			{
				if (this.filter.FilterChangesByFlags((FSChangeElem)((object)t), this.taskInfo))
				{
					return true;
				}
			}
			else if (typeof(T) == typeof(FSAccessElem))
			{
				if (this.filter.FilterAccessesByFlags((FSAccessElem)((object)t), this.taskInfo))
				{
					return true;
				}
			}
			return false;
		}

		protected override void Flush()
		{
			// Nothing is held here, so flushing only passes through to the output.
			base.Output.Flush();
		}

		protected override void Reset()
		{
		}

		private ReportOptions taskInfo;

		private ReportFilter filter = new ReportFilter();
	}
}
