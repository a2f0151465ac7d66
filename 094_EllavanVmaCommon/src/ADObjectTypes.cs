namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Object types of directory objects in activity records; 093's record builder gives a change
    /// of unresolved type the security group type.
    /// </summary>
    public static class ADObjectTypes
    {
        public const string SecurityGroup = "Security Group";
    }
}
