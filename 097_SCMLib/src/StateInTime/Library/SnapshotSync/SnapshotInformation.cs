
/*
 * Holds a snapshot's name, capture time and error log name as a mutable implementation of
 * ISnapshotInformation.
 */
namespace SCMLib.StateInTime.Library.SnapshotSync
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// The debugger shows the snapshot's name and time instead of the type name.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("SnapshotInformation: {Name} at {TimeOfSnapshot}")]
    public class SnapshotInformation : ISnapshotInformation
        {
            public string ErrorLogName { get; set; }
            public string Name { get; set; }
            public DateTime TimeOfSnapshot { get; set; }
        }
    }
