/*
 * Exception that hands a BaseNode clone to its catcher; the clone field is excluded from
 * serialization.
 */
using System;

namespace FSCRLib.ServerAnalysis
{
	[Serializable]
	public class CloneException : Exception
	{
		[NonSerialized]
		private BaseNode clone;

		public CloneException(BaseNode clone)
		{
			this.clone = clone;
		}

		public BaseNode Clone
		{
			get { return clone; }
		}
	} // public class CloneException : Exception
} // namespace FSCRLib.ServerAnalysis
