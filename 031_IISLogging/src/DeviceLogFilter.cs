/*
 * Selects IIS log records with status "302" whose URI stem matches the login pattern, labels each
 * by the device type in its query string, and counts records from the same device id and client
 * address as one.
 */
using System;
using System.Linq.Expressions;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Services.API.IISLogging;
using Ellavan.ALE.Services.API.Queries;

internal sealed class DeviceLogFilter : LogFilterBase
{
    public override string Title => ResourceStrings.GetCaptionText();

    protected override void ApplyCriteria(ComposeCriteria<IISLogRecordData> criteria) =>
                criteria.And(x => x.Status == "302").And(x => x.UriStem.Match(@"\/login"));

    /// <summary>
    /// A missing or empty device type gets the unknown-device text rather than an empty formatted
    /// label.
    /// </summary>
    protected override string GetDescription(IISLogRecord x) => String.IsNullOrEmpty(x.UriQuery.DeviceType) ? ResourceStrings.GetUnknownDeviceText() : ResourceStrings.GetDeviceTypeFormat().AsFormat(x.UriQuery.DeviceType);

    /// <summary>
    /// Both conditions must hold, so one device seen from two addresses stays two records.
    /// </summary>
    protected override bool IsSameRecord(IISLogRecord first, IISLogRecord second) => first.UriQuery.DeviceId == second.UriQuery.DeviceId && first.Address.Equals(second.Address);
}
