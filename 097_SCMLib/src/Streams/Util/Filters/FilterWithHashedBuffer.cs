namespace SCMLib.Streams.Util.Filters
{
  /// <summary>
  /// Filter that holds items in a keyed buffer of MaxSize entries and releases them in the buffer's
  /// First order.
  /// </summary>
  public abstract class FilterWithHashedBuffer<TKey, TValue>:Filter<TKey>
  {
    private int bufferSize;
    private System.Collections.Generic.IEqualityComparer<TKey> comparer;

    protected abstract FilterCore CreateFilterCore();

    /// <summary>
    /// The size and comparer are stored here, but each core receives its own values through its
    /// constructor.
    /// </summary>
    protected FilterWithHashedBuffer(int bufferSize)
    {
      this.bufferSize = bufferSize;
    }

    protected FilterWithHashedBuffer(int bufferSize, System.Collections.Generic.IEqualityComparer<TKey> comparer):this(bufferSize)
    {
      this.comparer = comparer;
    }

    protected int BufferSize
    {
      get
      {
        return this.bufferSize;
      }
      set
      {
        this.bufferSize = value;
      }
    }

    protected System.Collections.Generic.IEqualityComparer<TKey> Comparer
    {
      get
      {
        return this.comparer;
      }
      set
      {
        this.comparer = value;
      }
    }

    protected override IDisposableInputConveyer<TKey> GetFilteredInput(IDisposableInputConveyer<TKey> input)
    {
      return new FilteredBufferedInputConveyer(this.CreateFilterCore(), input);
    }

    protected override IOutputConveyer<TKey> GetFilteredOutput(IOutputConveyer<TKey> output)
    {
      return new FilteredBufferedOuputConveyer(this.CreateFilterCore(), output);
    }

    private sealed class FilteredBufferedOuputConveyer:IOutputConveyer<TKey>
    {
      private FilterWithHashedBuffer<TKey, TValue>.FilterCore core;
      private IOutputConveyer<TKey> conveyer;

      public FilteredBufferedOuputConveyer(
          FilterWithHashedBuffer<TKey, TValue>.FilterCore core,
          IOutputConveyer<TKey> conveyer)
      {
        this.core = core;
        this.conveyer = conveyer;
      }

      /// <summary>
      /// When the buffer is full, the First entry is written on before the new item is put, so at
      /// most MaxSize items are held. What Put does with a duplicate key is decided by the core.
      /// </summary>
      public void Write(TKey item)
      {
        if (this.core.Buffer.Size == this.core.MaxSize)
        {
          TKey first = this.core.Buffer.First;
          this.core.Buffer.Remove(first);
          this.conveyer.Write(first);
        }
        this.core.Put(item);
      }

      /// <summary>
      /// Everything still buffered is written out before the next conveyer is flushed; without this
      /// call, held items are never delivered.
      /// </summary>
      public void Flush()
      {
        while (this.core.Buffer.Size != 0)
        {
          TKey first = this.core.Buffer.First;
          this.core.Buffer.Remove(first);
          this.conveyer.Write(first);
        }
        this.conveyer.Flush();
      }
    }

    private sealed class FilteredBufferedInputConveyer:DisposableInputConveyer<TKey>
    {
      private FilterWithHashedBuffer<TKey, TValue>.FilterCore core;
      private 
          IDisposableInputConveyer<TKey> conveyer;

      public FilteredBufferedInputConveyer(
          FilterWithHashedBuffer<TKey, TValue>.FilterCore core,
          IDisposableInputConveyer<TKey> conveyer)
      {
        this.core = core;
        this.conveyer = conveyer;
      }

      /// <summary>
      /// Fills the buffer up to MaxSize before handing out its First item, so a read can pull
      /// several items from the source. An empty buffer after filling means end of stream.
      /// </summary>
      public override TKey Read()
      {
        this.Fill();
        if (this.core.Buffer.Size == 0)
          return default (TKey);
        TKey first = this.core.Buffer.First;
        this.core.Buffer.Remove(first);
        return first;
      }

      private void Fill()
      {

        // If Put does not grow the buffer, for instance with a repeated key, this loop keeps
        // reading until the buffer is full or the source ends.
        while (core.Buffer.Size != core.MaxSize)
        {

          TKey obj = conveyer.Read();
          if (obj == null)
            break;
          core.Put(obj);
        }
      }

      protected override void Dispose(bool disposing)
      {
        if (!disposing)
          return;
        if (this.conveyer != null)
          this.conveyer.Dispose();
        System.IDisposable disposable = this.core as System.IDisposable;
        if (disposable == null)
          return;
        disposable.Dispose();
      }
    }

    /// <summary>
    /// Per-conveyer state holding the buffer and its capacity.
    /// </summary>
    public abstract class FilterCore
    {
      private readonly HashedBuffer<TKey, TValue> queue;
      private readonly int maxSize;

      /// <summary>
      /// A null comparer selects the buffer's default key equality.
      /// </summary>
      protected FilterCore(int bufferSize, System.Collections.Generic.IEqualityComparer<TKey> comparer)
      {
        this.maxSize = bufferSize;
        if (comparer != null)
          this.queue =
              new HashedBuffer<TKey, TValue>(
                  bufferSize,
                  comparer);
        else
          this.queue = new HashedBuffer<TKey, TValue>(bufferSize);
      }

      public HashedBuffer<TKey, TValue> Buffer
      {
        get
        {
          return this.queue;
        }
      }

      public int MaxSize
      {
        get
        {
          return this.maxSize;
        }
      }

      /// <summary>
      /// Puts an item in the buffer; the subclass decides what happens with a key that is already
      /// held.
      /// </summary>
      public abstract void Put(TKey t);

    }
  }
}
