using System.Collections.Generic;

/// <summary>
/// A named group of settings a command reads from its arguments.
/// </summary>
internal class OptionSet
{
    private readonly string name;

    private readonly string description;

    private readonly List<NamedEntry> items = new List<NamedEntry>();

    public OptionSet(string name, string description)
    {
        this.name = name;
        this.description = description;
    }

    public string GetName()
    {
        return name;
    }

    public string GetDescription()
    {
        return description;
    }

    public void Add(NamedEntry entry)
    {
        items.Add(entry);
    }

    public IEnumerable<NamedEntry> GetItems()
    {
        return items;
    }
}
