using System;
using System.Windows.Forms;

/// <summary>
/// Class save current cursor and set passed
/// And restore current cursor at dispose
/// </summary>
public sealed class WaitCursorScope : IDisposable
{
    #region Data

    /// <summary>
    /// Holds the cursor that was current at construction, so Dispose can restore exactly that one.
    /// </summary>
    private Cursor _saveCur = null;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="setCursor"></param>
    public WaitCursorScope(
        Cursor setCursor)
    {
        _saveCur = Cursor.Current;
        // Only Cursor.Current changes; use this in a using block so Dispose always puts the old
        // cursor back.
        Cursor.Current = setCursor;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
        Cursor.Current = _saveCur;
    }

    #endregion
}
