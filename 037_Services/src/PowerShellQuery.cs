/*
 * Runs a prepared PowerShell pipeline for a named computer and wraps each output object as a query
 * object tagged with that computer's name. Execute optionally appends an add-content command
 * carrying the filter as a script block, invokes the pipeline, and turns PowerShell runtime
 * failures into access-denied or service exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Queries.Common;
using System.Management.Automation;

internal sealed class PowerShellQuery : StringBasedQuery<IQueryObject>
{
    private readonly string computerName;
    private readonly PowerShell psCommand;
    private readonly string filterFileName;

    public PowerShellQuery(string computerName, PowerShell psCommand, string filterFileName)
        : base(new StringQueryBuilder())
    {
        this.computerName = computerName;
        this.psCommand = psCommand;
        this.filterFileName = filterFileName;
    }


    /// <summary>
    /// As an iterator, nothing runs until the result is enumerated; the add-content step, the
    /// invocation and any exception all happen on first enumeration, each time against the same
    /// PowerShell instance.
    /// </summary>
    public override IEnumerable<IQueryObject> Execute(string filter)
    {
        if (filter.Any())
        {
            psCommand.AddCommand("add-content").AddParameter("value", ScriptBlock.Create(filter));
            Logger.Debug("PowerShell process is starting. Filter file: {0}, filter: {1}".AsFormat(filterFileName, filter));
        }
        else
            Logger.Debug("PowerShell process is starting. Filter file: {0}".AsFormat(filterFileName));


        ICollection<PSObject> powerShellOutput;
        try
        {
            powerShellOutput = psCommand.Invoke();
        }
        catch (RuntimeException e)
        {
            // A security exception inside the runtime failure marks denied access; any other
            // runtime failure becomes a ServiceException.
            if (e.InnerException is System.Security.SecurityException)
                throw new AccessIsDeniedException(ErrorMessages.GetResourceString11().AsFormat("PowerShell", computerName), e);
            throw new ServiceException(ErrorMessages.GetResourceString11().AsFormat("PowerShell", computerName), e);
        }

        foreach (PSObject o in powerShellOutput)
            yield return new PsObjectQueryObject(computerName, o);
    }
}
