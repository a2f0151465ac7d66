/*
 * Holds a percentage-style progress value for binding. AddProgress adds increments on the
 * dispatcher, and Complete and Clear set it to 100 and 0.
 */
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.ViewModels.Common;

internal sealed class ProgressIndicator : ViewModelBase, IProgressIndicator
{
    bool _isIndeterminate;
    double _progressValue;

    public bool IsIndeterminate
    {
        get { return _isIndeterminate; }
        set { SetProperty(ref _isIndeterminate, value, "IsIndeterminate"); }
    }

    public double ProgressValue
    {
        get { return _progressValue; }
        private set { SetProperty(ref _progressValue, value, nameof(ProgressValue)); }
    }

    public void AddProgress(double value)
    {
        DispatchAction(() =>
        {
            // Adds to the field directly and then raises the change notification. For example,
            // starting from 0, three calls with 25 give 75, and Complete then sets 100.
            _progressValue += value;
            RaisePropertyChanged(nameof(ProgressValue));
        });
    }

    public void Complete()
    {
        ProgressValue = 100;
    }

    public void Clear()
    {
        ProgressValue = 0;
    }
}
