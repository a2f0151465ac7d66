using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;

namespace SCMLib.EventAnalysis.Filters
{
    /// <summary>
    /// Represents chain of filters.
    /// </summary>
    /// <typeparam name="T">Outgoing object type.</typeparam>
    public class FilterChain<T> : Filter<T>
    {
        #region Construction

        /// <summary>
        /// Creates new instance of the <see cref="FilterChain{T}"/> class.
        /// </summary>
        /// <param name="filters">Filter to add to the chain.</param>
        public FilterChain(ICollection<Filter<T>> filters)
        {
            m_chain.AddRange(filters);
        }
        /// <summary>
        /// Creates new instance of the <see cref="FilterChain{T}"/> class.
        /// </summary>
        /// <param name="filter">Filter to add to the chain.</param>
        public FilterChain(Filter<T> filter)
        {
            m_chain.Add(filter);
        }

        #endregion //Construction

        /// <summary>
        /// Changing either conveyer marks the chain as unbuilt, so the next Read, Write or Flush
        /// rewires the inner filters.
        /// </summary>
        protected override InputConveyer<T> Input
        {
            get
            {
                return base.Input;
            }
            set
            {
                base.Input = value;
                m_Built = false;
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
                m_Built = false;
            }
        }

        #region Implementation

        /// <summary>
        /// Wiring is deferred until first use, because Input and Output may be assigned after
        /// construction.
        /// </summary>
        private void Build()
        {
            if (m_Built)
                return;

            #region Chain inner filters.

            // The input conveyer is wrapped by the filters in list order, so the last filter in
            // the list is the outermost reader.
            m_input = Input;
            foreach (Filter<T> filter in m_chain)
                m_input = filter.CreateInputConveyer(m_input);

            // The output is wrapped in reverse, so the first filter becomes the outermost writer
            // and both directions see the filters in list order. The second Reverse restores the
            // original order for later rebuilds.
            m_chain.Reverse();
            m_output = Output;
            foreach (Filter<T> filter in m_chain)
                m_output = filter.CreateOutputConveyer(m_output);
            m_chain.Reverse();

            #endregion //Chain inner filters.

            m_Built = true;
        }

        /// <summary>
        /// Reads object of the type <typeparamref name="T"/> from input conveyer.
        /// </summary>
        /// <returns>Read <typeparamref name="T"/> object.</returns>
        protected override T Read()
        {
            Build();

            return m_input.Read();
        }

        /// <summary>
        /// Writes object of the type <typeparamref name="T"/> to output conveyer.
        /// </summary>
        /// <param name="t">Object to write.</param>
        protected override void Write(T t)
        {
            Build();

            m_output.Write(t);
        }

        /// <summary>
        /// Flushes output conveyer, so it can make some final stuff (write, if needed) with remaining buffered object.
        /// </summary>
        protected override void Flush()
        {
            Build();

            m_output.Flush();
        }

        /// <summary>
        /// Resets contained inner filters object state.
        /// </summary>
        protected override void Reset()
        {
            // Just nothing,
            // because Filter<T>.Reset resets input and output conveyers wich are equales to the wnutry ones of each filter of the chain.
            // So it´s doing what we need in this case yet.
        }

        private bool m_Built;

        private InputConveyer<T> m_input;

        private OutputConveyer<T> m_output;

        private readonly List<Filter<T>> m_chain = new List<Filter<T>>();

        #endregion //Implementation
    }
}
