using System.ComponentModel;

/// <summary>The audit wizard's buttons a page leaves enabled (WizardForm.UpdateButtons).</summary>
[System.Flags]
public enum PageState
{
    None = 0,
    Back = 1,
    Next = 2,
    Cancel = 4,
    Finish = 8,
    /// <summary>The first page: forward or cancel.</summary>
    Ready = Next | Cancel,
    Active = Back | Next | Cancel,
    Default = Back | Next | Cancel,
    All = Back | Next | Cancel
}

/// <summary>The restore wizard's buttons a page leaves enabled (Wizard.ApplyPageButtons).</summary>
[System.Flags]
public enum PageButtons
{
    None = 0,
    Nothing = 0,
    Back = 1,
    Next = 2,
    Cancel = 4,
    Finish = 8,
    BackAndNext = Back | Next,
    /// <summary>While the changes are read: only cancelling.</summary>
    AquiringDataChanges = Cancel,
    /// <summary>The changes are shown: back, on or cancel.</summary>
    DiffView = Back | Next | Cancel,
    All = Back | Next | Cancel | Finish
}

/// <summary>Why the restore wizard leaves a page other than by its Next button.</summary>
public enum ErrorKind
{
    Back,
    Abort,
    Error,
    RequestDisplayErrorScreenState
}

/// <summary>Where a restore takes the objects' earlier state from.</summary>
public enum RestoreMode
{
    Rollback,
    RestoreFromSnapshots,
    RestoreFromTombstone
}

/// <summary>Next or Back on a restore-wizard page: a handler may refuse it and say why.</summary>
public sealed class CancelWithMessageEventArgs : CancelEventArgs
{
    public string ErrorMessage { get; private set; }

    /// <summary>Refuses the step with the message given.</summary>
    public void SetErrorMessage(string message)
    {
        ErrorMessage = message;
        Cancel = true;
    }
}

public delegate void ValueChangedHandler(object sender, CancelWithMessageEventArgs e);

public delegate void SelectionChangedHandler(object sender, TextCancelEventArgs e);
