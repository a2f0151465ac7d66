/*
 * Declares report generation from a user, a computer list and errors, returning a string, plus a
 * setter for the output path.
 */
using System.Collections.Generic;
using Ellavan.ALE.DomainModel.Security;

internal interface IReportGenerator
{
    string GenerateReport(User user, IEnumerable<ComputerListItem> computers, IEnumerable<ErrorEntry> errors);
    void SetOutputPath(string path);
}
