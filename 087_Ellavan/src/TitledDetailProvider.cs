/*
 * Abstract base that leaves the object type and the detail enumeration to subclasses and fixes
 * only the error prefix. The prefix formats a localized template with the subclass's object type
 * and the server name plus a suffix.
 */
using System.Collections.Generic;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal abstract class TitledDetailProvider : DetailProviderBase
{
    protected TitledDetailProvider(string serverName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected abstract override string GetSnapshotObjectType();

    protected abstract override IEnumerable<Detail> EnumerateDetails();

    protected override string BuildErrorPrefix()
    {
        return string.Format(ResourceStrings3.GetLocalizedText01(), GetSnapshotObjectType(), this.ServerName + ResourceStrings2.GetString(-49781103));
    }
}
