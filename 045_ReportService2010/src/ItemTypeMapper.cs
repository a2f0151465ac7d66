/*
 * Maps a service type identifier to an ItemKind: report, data source and folder (as Directory)
 * match their constants, and anything else, null included, yields Unknown.
 */
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

internal static class ItemTypeMapper
{
    public static ItemKind ParseItemType(string typeId)
    {
        switch (typeId)
        {
            case TypeId.Report:
                return ItemKind.Report;
            case TypeId.DataSource:
                return ItemKind.DataSource;
            case TypeId.Folder:
                return ItemKind.Directory;
            default:
                return ItemKind.Unknown;
        }
    }
}
