using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.ALE;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.ViewModels.Common;

/// <summary>
/// Writes the results of an examination as a text file in the Results folder and opens it.
/// </summary>
internal sealed class MainViewModel : ViewModelBase, IReportGenerator
{
    private readonly IApplicationDirectory applicationDirectory;
    private readonly IUserInteraction userInteraction;
    private readonly IEnvironment environment;

    public MainViewModel(IApplicationDirectory applicationDirectory, IUserInteraction userInteraction, IEnvironment environment)
    {
        this.applicationDirectory = applicationDirectory;
        this.userInteraction = userInteraction;
        this.environment = environment;
    }

    /// <summary>
    /// One line for the user and its lockout state, each computer with its origins and their
    /// problems indented below it, then the errors; returns the file's path.
    /// </summary>
    public string GenerateReport(User user, IEnumerable<ComputerListItem> computers, IEnumerable<ErrorEntry> errors)
    {
        var report = new StringBuilder();
        report.AppendLine(Localization.LockedAccountNameTitle + " " + user.NTAccount.Value + " - " + (user.IsLockedOut ? Localization.Locked : Localization.Unlocked));
        foreach (var computer in computers)
        {
            report.AppendLine(computer.Name);
            foreach (var node in computer.Nodes)
            {
                report.AppendLine("  " + node.Name);
                if (node is OriginNode origin)
                {
                    foreach (var problem in origin.Nodes)
                        report.AppendLine("    [" + problem.Severity + "] " + problem.Name);
                }
            }
        }

        var errorList = errors.ToList();
        if (errorList.Count != 0)
        {
            report.AppendLine(Localization.FoundErrors);
            errorList.ForEach(error => report.AppendLine("  " + error.Name));
        }

        Directory.CreateDirectory(applicationDirectory.ResultsFolder);
        var fileName = user.NTAccount.Value.Replace('\\', '_') + "_" + environment.NowDateTime.ToString("yyyyMMdd_HHmmss") + ".txt";
        var path = Path.Combine(applicationDirectory.ResultsFolder, fileName);
        File.WriteAllText(path, report.ToString());
        return path;
    }

    public void SetOutputPath(string path)
    {
        userInteraction.GoToLink(path);
    }
}
