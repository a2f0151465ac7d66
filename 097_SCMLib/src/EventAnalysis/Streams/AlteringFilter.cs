namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// A filter that may change each item or drop it (Mangle returns false).
    /// </summary>
    public abstract class AlteringFilter<T> : Filter<T>
    {
        protected abstract bool Mangle(ref T t);

        /// <summary>
        /// The next item the filter keeps; the default value at the end of the input.
        /// </summary>
        protected override T Read()
        {
            while (true)
            {
                T t = Input.Read();
                if (t == null)
                    return t;
                if (Mangle(ref t))
                    return t;
            }
        }

        protected override void Write(T t)
        {
            if (Mangle(ref t))
                Output.Write(t);
        }
    }
}
