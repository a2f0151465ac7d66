/*
 * Enums for product edition (free or full) and server type, where MSSQL2005 is 1.
 */
namespace Ellavan.SQLA.Library
{
    public enum EditionType
    {
        FreeEdition = 0,
        FullEdition = 1
    }

    public enum ServerType
    {
        Other = 0,
        MSSQL2005 = 1
    }
}
