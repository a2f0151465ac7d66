/*
 * Adds status calculation and cancellation access to the service lifecycle.
 */
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Status.Calculator;

interface ISitServiceHost : ISitLifecycle
{
    IStatusCalculator GetStatusCalculator();

    ICancellationTokenSource GetCancellationSource();
}
