/// <summary>
/// Immutable holder for the six strings of a tree entry; each field is set once in the constructor
/// and exposed through a getter. The five-argument constructor sets target to an empty string, so
/// HasTarget is false for such nodes, as it is for any node with a null or empty target.
/// </summary>
internal sealed class TreeNode
{
    private readonly string id;
    private readonly string name;
    private readonly string category;
    private readonly string icon;
    private readonly string tooltip;
    private readonly string target;

    public TreeNode(string id, string name, string category, string icon, string tooltip, string target)
    {
        this.id = id;
        this.name = name;
        this.category = category;
        this.icon = icon;
        this.tooltip = tooltip;
        this.target = target;
    }

    public TreeNode(string id, string name, string category, string icon, string tooltip)
        : this(id, name, category, icon, tooltip, string.Empty)
    {
    }

    public string GetTarget()
    {
        return target;
    }

    public string GetTooltip()
    {
        return tooltip;
    }

    public string GetIcon()
    {
        return icon;
    }

    public string GetCategory()
    {
        return category;
    }

    public string GetName()
    {
        return name;
    }

    public string GetId()
    {
        return id;
    }

    public bool HasTarget()
    {
        return !string.IsNullOrEmpty(GetTarget());
    }
}
