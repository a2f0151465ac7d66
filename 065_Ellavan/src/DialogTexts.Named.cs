/// <summary>
/// The dialog texts the AD pickers ask for by name.
/// </summary>
internal sealed partial class DialogTexts
{
    internal static string LeadershipGroup() { return "Select the leadership group:"; }

    internal static string LeadershipGroupMessage() { return "Select Leadership Group"; }

    internal static string FolderOwners() { return "Select the folder owners:"; }

    internal static string FolderOwnersHint() { return "Select Folder Owners"; }

    internal static string ErrorCaption() { return "Error"; }

    internal static string ItemAlreadyExists() { return "This item is already in the list."; }

    internal static string AccountNotFound() { return "Cannot find {1} in {0}."; }
}
