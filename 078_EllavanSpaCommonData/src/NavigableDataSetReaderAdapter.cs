/*
 * Presents a navigable reader of one record type as a reader of another. Each record read from the
 * wrapped reader is converted by the context creation policy. End-of-file checks, positions and
 * moves pass straight through. The wrapped reader is fetched from its resource wrapper on every
 * call, and Dispose disposes that wrapper.
 */
namespace Ellavan.Spa.Common.Data
{
    public sealed class NavigableDataSetReaderAdapter<TDest, TSource, TPosition> : INavigableDataSetReader<TDest, TPosition>
    {
        private readonly CustomResourceWrapper<INavigableDataSetReader<TSource, TPosition>> subject;
        private readonly IContextCreationPolicy<TDest, TSource> factory;

        public NavigableDataSetReaderAdapter(CustomResourceWrapper<INavigableDataSetReader<TSource, TPosition>> subject, IContextCreationPolicy<TDest, TSource> factory)
        {
            this.subject = subject;
            this.factory = factory;
        }

        public TDest GetNextRecord()
        {
            return factory.Create(
                subject.Get().GetNextRecord()
            );
        }

        public bool IsEof()
        {
            return subject.Get().IsEof();
        }

        /// <summary>
        /// Positions belong to the source reader, so a value returned here can be passed back to
        /// SetPosition unchanged.
        /// </summary>
        public TPosition GetPosition()
        {
            return subject.Get().GetPosition();
        }

        public void SetPosition(TPosition position)
        {
            subject.Get().SetPosition(position);
        }

        public void MoveToBegin()
        {
            subject.Get().MoveToBegin();
        }

        public void MoveToEnd()
        {
            subject.Get().MoveToEnd();
        }

        public void Dispose()
        {
            subject.Dispose();
        }
    }
}
