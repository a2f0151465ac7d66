using System.Collections.Generic;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal abstract class TitledDetailProvider : DetailProviderBase
{
    protected abstract override string Title { get; }

    protected abstract override IEnumerable<Detail> GetDetails();

    /// <summary>
    /// The title combines the subclass Title with the server name.
    /// </summary>
    protected override string FormatTitle()
    {
        return string.Format(ResourceStrings3.GetLocalizedText01(), Title, this.ServerName + ResourceStrings2.GetString(-49781103));
    }
}
