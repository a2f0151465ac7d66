using System.ComponentModel;

internal sealed partial class ExaminingViewModel
{
    /// <summary>
    /// Asked before each examination: the names are checked, then the examiner is authenticated
    /// and the domain and user looked up; the first failure refuses the start, its error shown.
    /// </summary>
    private void OnExaminingStartings(object sender, CancelEventArgs args)
    {
        IsInputValidating = true;
        try
        {
            args.Cancel = !CheckInputNames() || !PerformValidateAndExamine();
        }
        finally
        {
            IsInputValidating = false;
        }
    }
}
