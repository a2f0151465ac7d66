/*
 * Enumerates the kinds of computer source; Undefined, zero, is the default of any unset field.
 */
namespace ComputerCollectionManagement.Interfaces
{
    public enum ComputerSourceType
    {
        Undefined = 0,
        ComputerName = 1,
        IPRange = 2,
        DynamicFile = 3,
        AD = 4
    }
}
