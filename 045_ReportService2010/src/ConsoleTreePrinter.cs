/*
 * Prints a command's help to the console: its description, an aligned list of its options with a
 * usage example, then each option set with its entries. Each section is built as a string by a
 * private helper, and GetCount joins them in a single Console.Write. Column width is worked out
 * separately for each list from that list's longest name.
 */
using System;
using System.Web.Services.Description;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml.Schema;

internal sealed class ConsoleTreePrinter : CounterBase {
	/// <summary>
	/// ProgramCommand comes from the base class. The method returns 0 after writing, whatever the
	/// options are.
	/// </summary>
	public override int GetCount() {
		System.Text.StringBuilder text = new System.Text.StringBuilder();

		text.AppendLine(ProgramCommand.Description);
		text.Append(GetOptionsUsage(ProgramCommand));
		text.Append(GetOptionSets(ProgramCommand));
		Console.Write(text.ToString());

		return 0;
	}

	private static string GetOptionUsage(CounterBase option, int width) {

		// Each description starts 4 spaces past the longest name. With a width of 4, a name of
		// length 1 gets 7 spaces and a name of length 4 gets 4. The format receives the name,
		// padding and description as arguments 0, 1 and 2.
		string padding = new string(' ', width - option.Name.Length + 4);
		string line = string.Format(ResourceStrings.GetMessage05(), option.Name, padding, option.Description);
		return line;
	}

	private static string GetOptionsList(CounterBase command) {
		System.Text.StringBuilder result = new System.Text.StringBuilder();
		// The width starts at 0, so a command with no options produces no option lines.
		int width = 0;
		foreach (CounterBase option in command.Options) {
			bool longer = option.Name.Length > width;
			if (longer) {
				width = option.Name.Length;
			}
		}

		foreach (CounterBase option in command.Options) {
			result.Append(GetOptionUsage(option, width));
		}

		return result.ToString();
	}

	private static string GetOptionsUsage(CounterBase command) {
		System.Text.StringBuilder result = new System.Text.StringBuilder();
		result.AppendFormat(ResourceStrings.GetMessage09());
		result.Append(GetOptionsList(command));
		result.AppendFormat(ResourceStrings.GetMessage06(), command.UsageExample);
		string text = result.ToString();
		return text;
	}

	private static string GetOption(NamedEntry entry, int width) {
		System.Text.StringBuilder result = new System.Text.StringBuilder();
		// This uses the same padding rule as GetOptionUsage, measured against the longest entry
		// name in this option set.
		string padding = new string(' ', width - entry.Name().Length + 4);
		bool hasDefault = entry.HasDefault();
		// An entry with a default uses a second format that takes the default as argument 3.
		// Convert.ToString turns a null default into an empty string.
		if (hasDefault) {
			result.AppendFormat(ResourceStrings.GetMessage12(), new object[] { entry.Name(), padding, entry.Description(), System.Convert.ToString(entry.GetDefaultValue()) });
		} else {
			result.AppendFormat(ResourceStrings.GetMessage11(), entry.Name(), padding, entry.Description());
		}

		string text = result.ToString();
		return text;
	}

	private static string GetOptionSet(OptionSet optionSet) {
		System.Text.StringBuilder result = new System.Text.StringBuilder();
		result.AppendFormat(ResourceStrings.GetMessage10(), optionSet.GetDescription());
		int width = 0;
		foreach (NamedEntry entry in optionSet.GetItems()) {
			bool longer = entry.Name().Length > width;
			if (longer) {
				width = entry.Name().Length;
			}
		}

		foreach (NamedEntry entry in optionSet.GetItems()) {
			result.Append(GetOption(entry, width));
		}

		string text = result.ToString();
		return text;
	}

	private static string GetOptionSets(CounterBase command) {
		System.Text.StringBuilder result = new System.Text.StringBuilder();
		// Option sets are printed in CommandGroups order, each headed by its description, and one
		// closing message follows the last set.
		foreach (OptionSet optionSet in command.CommandGroups) {
			result.Append(GetOptionSet(optionSet));
		}

		result.AppendFormat(ResourceStrings.GetMessage07());
		string text = result.ToString();
		return text;
	}
}
