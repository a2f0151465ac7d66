using System;

using System.Windows.Forms;

/// <summary>
/// Event argument class
/// </summary>
/// <typeparam name="TResult"></typeparam>
public sealed class ResultEventArgs<TResult> : EventArgs
{
    #region Data

    /// <summary>
    /// Holds the result as given; the one-argument constructor leaves the exception null.
    /// </summary>
    private TResult _result;
    /// <summary>
    /// Null when there was no error, so callers should check GetException before trusting the
    /// value.
    /// </summary>
    private Exception _exception;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="result"></param>
    public ResultEventArgs(
       TResult result)
    {
        SetValue(result);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="result"></param>
    /// <param name="exception"></param>
    public ResultEventArgs(
       TResult result,
       Exception exception)
    {
        // Both values are kept as passed, so the arguments may carry a partial result alongside
        // the error.
        SetValue(result);
        SetException(exception);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets Result
    /// </summary>
    public TResult GetValue()
    {
        return _result;
    }

    private void SetValue(TResult value)
    {
        _result = value;
    }

    /// <summary>
    /// Gets Exception
    /// </summary>
    public Exception GetException()
    {
        return _exception;
    }

    private void SetException(Exception value)
    {
        _exception = value;
    }

    #endregion
}
