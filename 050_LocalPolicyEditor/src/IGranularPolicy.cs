namespace LocalPolicyEditor
{
    using System;

    /// <summary>
    /// Reads and writes the advanced audit subcategory settings.
    /// </summary>
    public interface IGranularPolicy
    {
        void SetAuditSubcategoryInformation(AuditEventOption value, params Guid[] subAudits);

        AuditPolicyInformationCollection GetAuditSubcategoryInformation(params Guid[] subAudits);
    }
}
