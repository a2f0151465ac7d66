/*
 * ORs protocol flags into the process-wide ServicePointManager setting, so protocols that are
 * already enabled stay enabled.
 */
using System.Web.Services.Description;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml.Schema;

public static class SecurityProtocolHelper{
	public static void AddProtocol(System.Net.SecurityProtocolType protocol) {
		System.Net.ServicePointManager.SecurityProtocol |= protocol;
	}

	public static bool TryAddProtocol(System.Net.SecurityProtocolType protocol) {
		bool added = default;
		try {
			AddProtocol(protocol);
			added = true;
		} catch {
			added = false;
		}
		return added;
	}
}
