/*
 * ProgressValue is read-only, so callers change it only through AddProgress, Complete and Clear.
 */
namespace Ellavan.ALE.Infrastructure.API.Services
{
    public interface IProgressIndicator
    {
        bool IsIndeterminate
        {
            get;
            set;
        }

        double ProgressValue
        {
            get;
        }

        void AddProgress(double addition);

        void Complete();

        void Clear();
    }
}
