namespace PrivaLio.DirectoryObjectPicker
{
    /// <summary>
    /// The column title of a selection list of each kind.
    /// </summary>
    public static class SelectionDialogTypeExtension
    {
        public static string getSelectionDialogTypeTitle(this SelectionDialogType type)
        {
            switch (type)
            {
                case SelectionDialogType.OU:
                case SelectionDialogType.OUs:
                case SelectionDialogType.ChildOUs:
                    return "Organizational Unit";
                case SelectionDialogType.Container:
                case SelectionDialogType.ContainersAndOUs:
                    return "Container";
                case SelectionDialogType.Computer:
                case SelectionDialogType.Computers:
                case SelectionDialogType.ComputersOU:
                case SelectionDialogType.ComputersOUAndForDynamic:
                    return "Computer";
                case SelectionDialogType.Server:
                    return "Server";
                case SelectionDialogType.Service:
                case SelectionDialogType.Services:
                case SelectionDialogType.AddSrvRoleService:
                    return "Service";
                case SelectionDialogType.User:
                case SelectionDialogType.Users:
                case SelectionDialogType.UserObject:
                    return "User";
                case SelectionDialogType.Group:
                case SelectionDialogType.Groups:
                case SelectionDialogType.GroupObject:
                case SelectionDialogType.LeadershipGroupsArray:
                    return "Group";
                case SelectionDialogType.UserOrGroupObject:
                case SelectionDialogType.UsersAndGroups:
                case SelectionDialogType.UsersAndGroupsAndBuiltIn:
                    return "User or Group";
                case SelectionDialogType.File:
                    return "File";
                case SelectionDialogType.FolderACL:
                case SelectionDialogType.FolderArray:
                case SelectionDialogType.FolderOwnerArray:
                    return "Folder";
                case SelectionDialogType.GPOList:
                case SelectionDialogType.AddSpecificGPO:
                    return "Group Policy Object";
                case SelectionDialogType.Exchange:
                    return "Exchange Server";
                default:
                    return "Name";
            }
        }
    }
}
