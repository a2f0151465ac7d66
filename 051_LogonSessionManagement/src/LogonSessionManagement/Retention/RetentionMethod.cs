/*
 * Names two retention methods; Direct, listed first, is the default value 0.
 */
namespace LogonSessionManagement.Retention
{
    public enum RetentionMethod
    {
        Direct,
        CopyToNewDb
    }
}
