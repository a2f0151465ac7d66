#region Using

using System;

#endregion

// ReSharper disable CheckNamespace
static class Launcher
// ReSharper restore CheckNamespace
{
    #region Methods

    /// <summary>
    /// Windows Forms dialogs such as the folder browser need a single-threaded apartment, so the
    /// attribute is kept on the entry point.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        // All startup work, tracing and error handling live in InteropRunner; Main only forwards
        // the raw arguments.
        InteropRunner.Execute(args);
    }

    #endregion
}
