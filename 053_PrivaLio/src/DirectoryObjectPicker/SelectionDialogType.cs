namespace PrivaLio.DirectoryObjectPicker
{
    /// <summary>
    /// What a selection dialog lets the user pick.
    /// </summary>
    public enum SelectionDialogType
    {
        Custom,
        All,
        OU,
        OUs,
        ChildOUs,
        Container,
        ContainersAndOUs,
        Computer,
        Computers,
        ComputersOU,
        ComputersOUAndForDynamic,
        Server,
        Service,
        Services,
        AddSrvRoleService,
        User,
        Users,
        UserObject,
        Group,
        Groups,
        GroupObject,
        UserOrGroupObject,
        UsersAndGroups,
        UsersAndGroupsAndBuiltIn,
        LeadershipGroupsArray,
        SAM,
        Exchange,
        File,
        FolderACL,
        FolderArray,
        FolderOwnerArray,
        GPOList,
        AddSpecificGPO,
        AddItemTypeField,
        SAM_Search_By_Rid,
        SAM_Search_Users,
        SAM_Search_Global_Groups
    }
}
