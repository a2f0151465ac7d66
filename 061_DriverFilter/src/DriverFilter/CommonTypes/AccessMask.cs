using System;

namespace DriverFilter.CommonTypes
{
    /// <summary>
    /// File access rights as the driver reports them; the rules compare masks as plain numbers.
    /// </summary>
    [Flags]
    [Serializable]
    public enum AccessMask
    {
    }
}
