using System;
using Ellavan.ALE.Services;
using Ellavan.ALE.Services.API;

namespace Ellavan.ALE
{
	/// <summary>
	/// Reads the switches /user:DOMAIN\name, /admin:DOMAIN\name, /password:text and /days:N (also
	/// with '-' and '='), names in any case. Anything else is left out, so a missing or unreadable
	/// user name is reported by the input checks, not here.
	/// </summary>
	internal sealed class CommandLineParser : ICommandLineParser
	{
		public CommandLineArguments Parse(string[] args)
		{
			var result = new CommandLineArguments();
			foreach (var arg in args)
			{
				if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-'))
					continue;

				var separator = arg.IndexOfAny(new[] { ':', '=' });
				if (separator < 0)
					continue;

				var name = arg.Substring(1, separator - 1);
				var value = arg.Substring(separator + 1);
				if (name.Equals("user", StringComparison.OrdinalIgnoreCase))
					result.UserName = value;
				else if (name.Equals("admin", StringComparison.OrdinalIgnoreCase))
					result.AdminName = value;
				else if (name.Equals("password", StringComparison.OrdinalIgnoreCase))
					result.AdminPassword = value;
				else if (name.Equals("days", StringComparison.OrdinalIgnoreCase))
					result.SetExaminingRange(value);
			}

			return result;
		}
	}
}
