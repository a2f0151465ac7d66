namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// A step of the change-analysis pipeline: put in front of an input conveyer it reads from it,
    /// put in front of an output conveyer it writes into it.
    /// </summary>
    public abstract class Filter<T>
    {
        private InputConveyer<T> input;
        private OutputConveyer<T> output;

        protected virtual InputConveyer<T> Input
        {
            get { return input; }
            set { input = value; }
        }

        protected virtual OutputConveyer<T> Output
        {
            get { return output; }
            set { output = value; }
        }

        protected abstract T Read();

        protected abstract void Write(T t);

        protected virtual void Flush()
        {
            if (Output != null)
                Output.Flush();
        }

        /// <summary>
        /// Resets the conveyers the filter stands in front of.
        /// </summary>
        protected virtual void Reset()
        {
            if (Input != null)
                Input.Reset();
            if (Output != null)
                Output.Reset();
        }

        public InputConveyer<T> CreateInputConveyer(InputConveyer<T> inputConveyer)
        {
            Input = inputConveyer;
            return new FilteredInput(this);
        }

        public OutputConveyer<T> CreateOutputConveyer(OutputConveyer<T> outputConveyer)
        {
            Output = outputConveyer;
            return new FilteredOutput(this);
        }

        private sealed class FilteredInput : InputConveyer<T>
        {
            private readonly Filter<T> filter;

            public FilteredInput(Filter<T> filter)
            {
                this.filter = filter;
            }

            public T Read()
            {
                return filter.Read();
            }

            public void Reset()
            {
                filter.Reset();
            }

            public void Close()
            {
                if (filter.Input != null)
                    filter.Input.Close();
            }
        }

        private sealed class FilteredOutput : OutputConveyer<T>
        {
            private readonly Filter<T> filter;

            public FilteredOutput(Filter<T> filter)
            {
                this.filter = filter;
            }

            public void Write(T t)
            {
                filter.Write(t);
            }

            public void Flush()
            {
                filter.Flush();
            }

            public void Reset()
            {
                filter.Reset();
            }
        }
    }
}
