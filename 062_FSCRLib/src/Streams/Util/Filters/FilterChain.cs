/*
 * Composes several filters so that items pass through them in list order in both directions.
 */
using System.Collections.Generic;

namespace FSCRLib.Streams.Util.Filters
{
  public class FilterChain<T>:IFilter<T>
  {
    private List<IFilter<T>> chain = new List<IFilter<T>>();

    public FilterChain(System.Collections.Generic.ICollection<IFilter<T>> filters)
    {
      this.chain.AddRange((System.Collections.Generic.IEnumerable<IFilter<T>>) filters);
    }

    public FilterChain(Filter<T> filter)
    {
      this.chain.Add((IFilter<T>) filter);
    }

    public IInputProvider<T> CreateInputProvider(IInputProvider<T> input)
    {
      IInputProvider<T> input1 = input;
      // With filters A then B, B wraps A and A wraps the source, so a read item goes through A
      // before B.
      foreach (IFilter<T> filter in this.chain)
        input1 = filter.CreateInputProvider(input1);
      return input1;
    }

    public IOutputConveyer<T> CreateOutputConveyer(IOutputConveyer<T> output)
    {
      IOutputConveyer<T> output1 = (IOutputConveyer<T>) null;
      List<IFilter<T>> filterList = new List<IFilter<T>>((System.Collections.Generic.IEnumerable<IFilter<T>>) this.chain);
      // Wrapping in reverse order makes A the outermost writer: a written item goes through A,
      // then B, then the given output, which matches the read order.
      filterList.Reverse();
      output1 = output;
      using (System.Collections.Generic.List<IFilter<T>>.Enumerator enumerator = filterList.GetEnumerator())
      {
        while (enumerator.MoveNext())
          output1 = enumerator.Current.CreateOutputConveyer(output1);
      }
      return output1;
    }
  }
}
