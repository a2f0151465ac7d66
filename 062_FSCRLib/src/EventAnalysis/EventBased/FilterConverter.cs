/*
 * Lets a filter that works on T1 values act as a filter over T2 by converting values on both sides
 * of the inner filter.
 */
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis.EventBased
{
	internal class FilterConverter<T1, T2> : IFilter<T2>
	{
		private IFilter<T1> filter;
		private ITypeConverter converter;

		public FilterConverter(IFilter<T1> filter, ITypeConverter converter)
		{
			this.filter = filter;
			this.converter = converter;
		}

		#region IFilter<T2> Members

		public IInputProvider<T2> CreateInputProvider(IInputProvider<T2> input)
		{
			// T2 input is converted to T1 for the inner filter, and its result is converted back
			// to T2; C# picks each ConvertTo overload from the delegate type the wrapper expects.
			return new InputConverter<T1, T2>(filter.CreateInputProvider(new InputConverter<T2, T1>(input, converter.ConvertTo)), converter.ConvertTo);
		}

		public IOutputConveyer<T2> CreateOutputConveyer(IOutputConveyer<T2> output)
		{
			return new OutputConverter<T1, T2>(filter.CreateOutputConveyer(new OutputConverter<T2, T1>(output, converter.ConvertTo)), converter.ConvertTo);
		}

		#endregion

		/// <summary>
		/// Both directions are required because every call wraps the stream twice.
		/// </summary>
		internal interface ITypeConverter
		{
			T2 ConvertTo(T1 value);
			T1 ConvertTo(T2 value);
		}
	}
}
