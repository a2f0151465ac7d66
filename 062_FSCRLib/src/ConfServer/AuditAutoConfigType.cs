/*
 * Holds automatic-audit tuning values, each marked ReadOnly with MissingRead set to Preserve; the
 * initializers are the values a new instance starts with.
 */
namespace FSCRLib.ConfServer
{
	internal class AuditAutoConfigType
	{
		// Fields
		[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
		internal AclWriteModeType AclWriteMode;
		[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
		internal int TraverseJobInterval = 0x9ab0;
		/// <summary>
		/// In decimal, 0x870 is 2160, 0x5a0 below is 1440 and 0x9ab0 above is 39600.
		/// </summary>
		[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
		internal int TraverseJobTtl = 0x870;
		[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
		internal int TraverseJobRuntimeLimit = 0x5a0;
		[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
		internal int TraverseJobSpeedLimit = 500;
		[TranslateMember(ReadOnly=true, MissingRead=TranslateMember.OnMissingRead.Preserve)]
		internal bool StopCheckOnMaxError = true;

		// Nested Types
		internal enum AclWriteModeType
		{
			/// <summary>
			/// Overwrite is the zero value, so AclWriteMode on a new instance is Overwrite.
			/// </summary>
			Overwrite,
			Append
		}
	}
}
