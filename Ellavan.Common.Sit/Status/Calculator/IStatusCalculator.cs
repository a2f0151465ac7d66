namespace Ellavan.Common.Sit.Status.Calculator
{
    public interface IStatusCalculator
    {
        StatusState CalculateCurrentStatus();
    }
}
