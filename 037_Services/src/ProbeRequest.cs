/*
 * Holds a host token, a settings object and a time zone name list, and hands each back unchanged
 * through a getter.
 */
using System.Collections.Generic;
using System.Linq;

sealed class ProbeRequest
{
	private readonly string _token;

	private readonly SettingsHolder _parameters;

	private readonly IReadOnlyCollection<string> _windowsTimeZoneNames; 

	public ProbeRequest(string token, SettingsHolder parameters, IEnumerable<string> windowsTimeZoneNames)
	{
		_token = token;
		_parameters = parameters;
		// ToList copies the names, so later changes to the caller's sequence do not show here.
		_windowsTimeZoneNames = windowsTimeZoneNames.ToList();
	}

	public string GetHost()
	{
		return _token;
	}
	
	public SettingsHolder GetContext()
	{
		return _parameters;
	}

	public IReadOnlyCollection<string> GetNames()
	{
		return _windowsTimeZoneNames;
	}
}
