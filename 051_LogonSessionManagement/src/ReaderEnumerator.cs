/// <summary>
/// Enumerates a command's result rows lazily, projecting the reader's current row into T; the
/// command runs on the first MoveNext, and Dispose releases both the reader and the command.
/// </summary>
internal sealed class ReaderEnumerator<T> : System.Collections.Generic.IEnumerator<T>, System.IDisposable, System.Collections.IEnumerator {
    private System.Data.Common.DbCommand command;
    private System.Data.Common.DbDataReader reader;
    private System.Func<System.Data.Common.DbDataReader, T> projection;
    public ReaderEnumerator(System.Data.Common.DbCommand command, System.Func<System.Data.Common.DbDataReader, T> projection) {
        this.command = command;
        this.projection = projection;
    }
    public T Current {
        get {
            // Projects the reader's current row on every access, so each read of Current runs the
            // projection again.
            return projection.Invoke(reader);
        }
    }
    public void Dispose() {
        if (reader != null) {
            reader.Dispose();
        }
        if (command != null) {
            command.Dispose();
        }
    }
    object System.Collections.IEnumerator.Current {
        get {
            return Current;
        }
    }
    public bool MoveNext() {
        // Once the reader is closed, enumeration is over.
        if (reader != null && reader.IsClosed) {
            return false;
        }
        if (reader == null) {
            Reset();
        }
        return reader.Read();
    }
    public void Reset() {
        reader = command.ExecuteReader();
    }
}
