/*
 * Three data kinds with explicit values zero through two.
 */
namespace SCMLib.DcsShim
{
    public enum DataType
    {
        Activity = 0,
        Sit = 1,
        Status = 2,
    }
}
