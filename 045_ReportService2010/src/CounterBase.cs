using System;
using System.Collections.Generic;

/// <summary>
/// One command of the program: its name and description, its subcommands (Options), its option sets
/// (CommandGroups) and the helper commands registered with it (its usage printer), which know it as their
/// ProgramCommand. Run picks the subcommand its first argument names, else reads the arguments as
/// "/name:value" options of its option sets and runs GetCount.
/// </summary>
internal abstract class CounterBase
{
    private readonly List<CounterBase> commands = new List<CounterBase>();

    private readonly List<OptionSet> optionSets = new List<OptionSet>();

    private readonly List<CounterBase> helpers = new List<CounterBase>();

    protected CounterBase()
    {
    }

    protected CounterBase(string name, string description)
    {
        Name = name;
        Description = description;
    }

    public string Name { get; private set; }

    public string Description { get; private set; }

    /// <summary>
    /// The command this one belongs to (for a usage printer, the command it prints).
    /// </summary>
    public CounterBase ProgramCommand { get; private set; }

    public IEnumerable<CounterBase> Options
    {
        get { return commands; }
    }

    public IEnumerable<OptionSet> CommandGroups
    {
        get { return optionSets; }
    }

    /// <summary>
    /// The command line that reaches this command: the names from the program down to it.
    /// </summary>
    public string UsageExample
    {
        get { return ProgramCommand == null ? Name : ProgramCommand.UsageExample + " " + Name; }
    }

    public abstract int GetCount();

    public void AddCommand(CounterBase command)
    {
        command.ProgramCommand = this;
        commands.Add(command);
    }

    public void AddOption(OptionSet optionSet)
    {
        optionSets.Add(optionSet);
    }

    public void Register(OptionSet optionSet)
    {
        AddOption(optionSet);
    }

    public void Register(CounterBase helper)
    {
        helper.ProgramCommand = this;
        helpers.Add(helper);
    }

    public int Run(string[] args, int index)
    {
        if (index < args.Length)
        {
            foreach (CounterBase command in commands)
            {
                if (string.Equals(command.Name, args[index], StringComparison.OrdinalIgnoreCase))
                {
                    return command.Run(args, index + 1);
                }
            }
        }
        for (int i = index; i < args.Length; i++)
        {
            if (!SetOption(args[i]))
            {
                // An argument that is neither a subcommand nor an option of this one: its usage instead.
                foreach (CounterBase helper in helpers)
                {
                    helper.GetCount();
                }
                return 1;
            }
        }
        return GetCount();
    }

    private bool SetOption(string argument)
    {
        if (argument.Length < 2 || argument[0] != '/')
        {
            return false;
        }
        int separator = argument.IndexOf(':');
        string name = separator < 0 ? argument.Substring(1) : argument.Substring(1, separator - 1);
        string value = separator < 0 ? bool.TrueString : argument.Substring(separator + 1);
        bool found = false;
        foreach (OptionSet optionSet in optionSets)
        {
            foreach (NamedEntry entry in optionSet.GetItems())
            {
                if (entry.IsEnabled() && string.Equals(entry.Name(), name, StringComparison.OrdinalIgnoreCase))
                {
                    entry.SetValue(value);
                    found = true;
                }
            }
        }
        return found;
    }
}
