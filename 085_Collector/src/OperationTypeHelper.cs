/*
 * Reports whether the value shares any set bit with the flag.
 */
using Ellavan.SQLA.Collector.Common;

public static class OperationTypeHelper
{
    public static bool HasOperation(OperationType @this, OperationType flag)
    {
        return ((@this & flag) != 0);
    }
}
