using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// The changes of one object in the change tree (its type and path), with an entry per changed
/// value.
/// </summary>
public sealed class ChangeGroup
{
    private readonly string type;
    private readonly string description;
    private readonly List<SettingsHolder> items;

    public ChangeGroup(string type, string description, List<SettingsHolder> items)
    {
        this.type = type;
        this.description = description;
        this.items = items;
    }

    public string GetDescription()
    {
        return description;
    }

    public List<SettingsHolder> GetItems()
    {
        return items;
    }
}

/// <summary>One value of a change group with its tree nodes, by property name.</summary>
public sealed class SettingsHolder
{
    private readonly string name;
    private readonly Dictionary<string, TreeNodeEntry> items = new Dictionary<string, TreeNodeEntry>(System.StringComparer.OrdinalIgnoreCase);

    public SettingsHolder(string name)
    {
        this.name = name;
    }

    public string GetName()
    {
        return name;
    }

    public Dictionary<string, TreeNodeEntry> GetItems()
    {
        return items;
    }
}

/// <summary>The tree node that shows a property's change.</summary>
public sealed class TreeNodeEntry
{
    private readonly string name;
    private readonly TreeNode node;

    public TreeNodeEntry(string name, TreeNode node)
    {
        this.name = name;
        this.node = node;
    }

    public TreeNode GetNode()
    {
        return node;
    }
}
