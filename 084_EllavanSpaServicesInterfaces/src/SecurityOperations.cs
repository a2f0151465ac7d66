/*
 * Flag set of security changes stored in a ulong, in three groups: security groups use bits 0x1 to
 * 0x8, role definitions 0x10 to 0x80, and role bindings 0x100 to 0x400. PermissionsOnly is 0x7F0,
 * which is All without the four group bits.
 */
using System;

namespace Ellavan.Spa.Services.Interfaces
{
	[Flags]
	public enum SecurityOperations : ulong
	{
		None = 0,

		SecGroupCreate = 0x1,
		SecGroupDelete = 0x2,
		SecGroupMemberAdd = 0x4,
		SecGroupMemberDel = 0x8,

		SecRoleDefCreate = 0x10,
		SecRoleDefDelete = 0x20,
		SecRoleDefModify = 0x40,
		SecRoleDefBreakInherit = 0x80,

		SecRoleBindUpdate = 0x100,
		SecRoleBindInherit = 0x200,
		SecRoleBindBreakInherit = 0x400,

		/// <summary>
		/// Joins all eleven flags, giving 0x7FF.
		/// </summary>
		All = SecGroupCreate | SecGroupDelete | SecGroupMemberAdd | SecGroupMemberDel
			  | SecRoleDefCreate | SecRoleDefDelete | SecRoleDefModify
			  | SecRoleBindUpdate
			  | SecRoleDefBreakInherit | SecRoleBindInherit | SecRoleBindBreakInherit,
		// The permission changes alone.
		PermissionsOnly = SecRoleDefCreate | SecRoleDefDelete | SecRoleDefModify | SecRoleDefBreakInherit | SecRoleBindUpdate | SecRoleBindInherit | SecRoleBindBreakInherit
	}
}
