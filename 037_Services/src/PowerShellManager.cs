/*
 * Builds PowerShell pipelines from either a single command with named string parameters or a whole
 * script. Each pipeline is wrapped in a PowerShellQuery together with the target computer's log
 * name and a readable form of what will run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Services.API.PowerShell;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;

internal sealed class PowerShellManager : IPsManager
{
	public IQuery<IQueryObject> QueryCommand(Computer computer, Credentials credentials, string command, IReadOnlyDictionary<string, string> parameters)
	{
		PowerShell shell = PowerShell.Create();

		shell.AddCommand(command);

		foreach (var pair in parameters)
		{
			shell.AddParameter(pair.Key, pair.Value);
		}

        // For example, Get-Foo with Name=x becomes the text Get-Foo -Name x. This only changes the
        // text passed on, because the shell already holds the parameters.
        if (parameters.Any())
        {
            //Не ремуйте. Так в Command помещается параметры для логгирования
            command = $"{command} {string.Join(" ", parameters.Select(p => $"-{p.Key} {p.Value}"))}";
        }

		return new PowerShellQuery(computer.GetLogName(), shell, command);
	}


	public IQuery<IQueryObject> QueryScript(Computer computer, Credentials credentials, string script)
	{
		PowerShell shell = PowerShell.Create();
		shell.AddScript(script);

		return new PowerShellQuery(computer.GetLogName(), shell, script);
	}
}
