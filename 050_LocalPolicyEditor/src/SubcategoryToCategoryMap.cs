namespace LocalPolicyEditor
{
    using System;

    /// <summary>
    /// Gives the category of a subcategory from the audit policy tables.
    /// </summary>
    internal class SubcategoryToCategoryMap
    {
        public Guid this[Guid subcategory]
        {
            get { return AuditPolicyList.GetCategoryBySubcategory(subcategory); }
        }
    }
}
