/*
 * Decorates a consumer: Put calls go straight to the target. Disposing the target and then copying
 * one stream into another is a separate step. Both streams come from creation policies and are
 * opened only at copy time, then closed when the copy ends.
 */
using System.Collections.Generic;
using System.IO;

using Ellavan.Spa.Common.Consumer;

namespace Ellavan.Spa.Common.Data
{
    public partial class DisposableConsumerCopyDecorator<T> : IDisposableConsumer<T>
    {
        /// <summary>
        /// Buffer size passed to StreamUtils.CopyTo for each copy. The constructor does not check
        /// the value.
        /// </summary>
        private readonly int _bufferSize;
        private readonly IDisposableConsumer<T> _target;
        private readonly ICreationPolicy<Stream> _sourceStreamFactory;
        private readonly ICreationPolicy<Stream> _destinationStreamFactory;
        private bool _isSourceEmpty;

        public DisposableConsumerCopyDecorator(
            IDisposableConsumer<T> target,
            ICreationPolicy<Stream> sourceStreamFactory,
            ICreationPolicy<Stream> destinationStreamFactory,
            int copyBufferSize)
        {
            _target = Throw.IfNullElseReturn(target, nameof(target));
            _sourceStreamFactory = Throw.IfNullElseReturn(sourceStreamFactory, nameof(sourceStreamFactory));
            _destinationStreamFactory = Throw.IfNullElseReturn(destinationStreamFactory, nameof(destinationStreamFactory));
            _bufferSize = copyBufferSize;
        }

        public void Put(T instance)
        {
            _target.Put(instance);
        }

        public void Put(IEnumerable<T> instances)
        {
            _target.Put(instances);
        }

        private void CopyAndDispose()
        {
            // The target is disposed before any stream is opened, so the copy starts only after
            // the target has been shut down.
            _target.Dispose();

            CopySource2Destination();
        }

        private void CopySource2Destination()
        {
            // Both streams are disposed when the copy finishes or throws. If creating the
            // destination throws, the using statement still disposes the source.
            using (Stream sourceStream = _sourceStreamFactory.Create())
            using (Stream destStream = _destinationStreamFactory.Create())
            {
                StreamUtils.CopyTo(sourceStream, destStream, _bufferSize);
            }
        }
    }
}
