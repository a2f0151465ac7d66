using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.IISLogging;
using Ellavan.ALE.Services.API.Queries;

/// <summary>
/// An examiner over the IIS logs of an Exchange server: the records its criteria keep that the
/// client signed in with become one origin reason per source computer, one problem per distinct
/// device or browser.
/// </summary>
internal abstract class LogFilterBase : IExaminer
{
    /// <summary>
    /// Set by the container (the filters have no constructors of their own).
    /// </summary>
    public ILogManager LogManager { get; set; }

    public abstract string Title { get; }

    public IEnumerable<ComputerRole> SupportedComputerRoles => new[] { ComputerRole.Exchange };

    public IReadOnlyCollection<OriginReason> Examine(IExaminingComputerContext context)
    {
        var client = context.ExaminingContext.Client;
        var names = new[] { context.ExaminingContext.DnsClientName, context.ExaminingContext.NetbiosClientName, client.UserPrincipalName, client.Name };
        List<IISLogRecordData> items;
        using (var query = context.Manager.QueryItems<IISLogRecordData>())
        {
            ApplyCriteria(query.Clause);
            // The log writes the user as it was typed, in any of the client's name forms.
            items = query.Clause.Execute().Where(item => names.Any(name => item.UserName.IsEqual(name))).ToList();
        }

        Logger.Debug("{0} IIS log records of {1} match '{2}'".AsFormat(items.Count, client.Name, Title));
        var records = new List<IISLogRecord>();
        foreach (var record in items.Select(item => LogManager.ConvertToRecord(item, client)))
        {
            if (!records.Any(known => IsSameRecord(known, record)))
                records.Add(record);
        }

        var computers = (IComputerProvider)context.ExaminingContext.Domain.Forest;
        var reasons = records
            .GroupBy(record => computers.GetComputerByIISLogRecord(record))
            .Select(group => new OriginReason(Title, group.Key,
                group.Select(record => new PotentialProblem(GetDescription(record), ProblemSeverity.Medium)).ToList(),
                ProblemSeverity.Medium))
            .ToList();
        return reasons.Any() ? reasons : OriginReason.None;
    }

    protected abstract void ApplyCriteria(ComposeCriteria<IISLogRecordData> criteria);

    protected abstract string GetDescription(IISLogRecord record);

    protected abstract bool IsSameRecord(IISLogRecord first, IISLogRecord second);
}
