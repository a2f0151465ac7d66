/*
 * Serializable permission policy entry: a security identifier as raw bytes, a permission mask, a
 * deny flag and a second flag, all four members required when deserialized.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContractAttribute]
    public class PermissionPolicyData
    {
        [DataMember(IsRequired = true)]
        public byte[] Sid { get; set; }

        [DataMember(IsRequired = true)]
        public RolePermissions Permissions { get; set; }

        [DataMember(IsRequired = true)]
        public bool DenyPermissions { get; set; }

        [DataMember(IsRequired = true)]
        public bool IgnoreBlockCReadPermissionPolicy { get; set; }
    }
}
