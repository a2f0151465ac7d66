namespace Ellavan.Common.Sit
{
    public enum StatusLevel
    {
        Information,
        Warning,
        Error
    }
}
