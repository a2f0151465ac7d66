/*
 * Builds file-system SACL audit entries from report option flags, and compares the audit set on an
 * object with an expected audit set. The static half turns ReportOptions bits into CommonAce lists
 * per SID (Everyone, optionally Anonymous). It can also render those lists as an audit-only SDDL
 * string, or parse an SDDL string or descriptor back into its SACL entries. The instance half
 * keeps the expected audit in an AceKeeper, filled once by the constructor and queried by tree
 * type and file type. The instance methods use it to merge expected entries into an existing ACL,
 * or to return entries missing from or in excess of an object's audit, matched either as exact
 * ACEs or as per-SID effective rights masks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

namespace FSCRLib.DataCollectors.Snapshot.Security
{
	/// <summary>
	/// Summary description for SystemAclTuner.
	/// </summary>
	public class SystemAclTuner2
	{
		/// <summary>
		/// Audited read access is only the ReadData bit; the "Bad" option flags in GetAuditFlags
		/// audit it.
		/// </summary>
		private const int ReadAuditRights = (int)FileSystemRights.ReadData;

		/// <summary>
		/// Rights that modify data, attributes, permissions or ownership, audited by the "Good"
		/// option flags; when both failure flags are set it is ORed with ReadAuditRights into a
		/// single failure ACE.
		/// </summary>
		private const int ChangeAuditRights = (int)(FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes
			| FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.WriteAttributes | FileSystemRights.Delete
			| FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership);

		/// <summary>
		/// Takes the expected minimal audit; each instance check below compares against this set.
		/// </summary>
		public SystemAclTuner2(ICollection<System.Security.AccessControl.CommonAce> minimalAudit)
		{
			// The aceKeeper field initializer runs before this body, so the keeper already exists
			// when it is filled here.
			aceKeeper.InitAceList(minimalAudit);
		}

		/// <summary>
		/// Производит обратное преобразование SDDL в набор ACE
		/// </summary>
		/// <param name="sddl">Строка SDDL</param>
		/// <returns></returns>
		internal static ICollection<System.Security.AccessControl.CommonAce> SddlToAceList(bool isDirectory, string sddl)
		{
			// isDirectory becomes the container flag and the descriptor is treated as
			// non-directory-service; parsing is done by CommonSecurityDescriptor, so a malformed
			// string throws from there.
			return SdToAceList(new CommonSecurityDescriptor(isDirectory, false, sddl));
		}
		
		/// <summary>
		/// Производит обратное преобразование SD в набор ACE
		/// </summary>
		/// <param name="csd">Дескриптор безопасности</param>
		/// <returns></returns>
		internal static ICollection<System.Security.AccessControl.CommonAce> SdToAceList(CommonSecurityDescriptor csd)
		{
			List<System.Security.AccessControl.CommonAce> aceList = new List<System.Security.AccessControl.CommonAce>();

			System.Security.AccessControl.CommonAcl acl = csd.SystemAcl;

			// A descriptor without a SACL yields an empty list rather than null, so callers can
			// count and iterate without a null check.
			if (acl != null)
			{
				foreach (System.Security.AccessControl.CommonAce ace in acl)
					aceList.Add(ace);
			}

			return aceList;
		}

		protected static ICollection<System.Security.AccessControl.CommonAce> GenerateEveryoneAndAnonymous(TaskInfo.ReportOptions ro)
		{
			List<System.Security.Principal.SecurityIdentifier> sids = new List<SecurityIdentifier>();
			// Well-known SIDs need no domain SID, hence the null second argument.
			sids.Add(new SecurityIdentifier(WellKnownSidType.WorldSid, null));
			sids.Add(new SecurityIdentifier(WellKnownSidType.AnonymousSid, null));
			return CreateAceList(sids, ro);
		}

		public static ICollection<System.Security.AccessControl.CommonAce> GenerateEveryone(TaskInfo.ReportOptions ro)
		{
			List<System.Security.Principal.SecurityIdentifier> sids = new List<SecurityIdentifier>();
			sids.Add(new SecurityIdentifier(WellKnownSidType.WorldSid, null));
			return CreateAceList(sids, ro);
		}

		protected static string GenerateSddlEveryoneAndAnonymous(TaskInfo.ReportOptions ro)
		{
			return CreateSddlFromAceList(GenerateEveryoneAndAnonymous(ro));
		}

		public static string GenerateSddlEveryone(TaskInfo.ReportOptions ro)
		{
			return CreateSddlFromAceList(GenerateEveryone(ro));
		}

		private static string CreateSddlFromAceList(ICollection<System.Security.AccessControl.CommonAce> aceList)
		{
			// Starts from an empty descriptor with no owner, group or ACLs; only its SACL is
			// filled below.
			RawSecurityDescriptor rsd = new RawSecurityDescriptor(string.Empty);

			RawAcl racl = new RawAcl(RawAcl.AclRevision, aceList.Count);
			foreach (System.Security.AccessControl.GenericAce ace in aceList)
			{
				// Inserting at Count appends, so the entries keep the order the collection
				// enumerates them in.
				racl.InsertAce(racl.Count, ace);
			}
			// Marks the SACL as present so the descriptor reports it together with the ACL
			// assigned next.
			rsd.SetFlags(rsd.ControlFlags | ControlFlags.SystemAclPresent);
			rsd.SystemAcl = racl;
			// Only the audit section is requested, so the string holds just the SACL part and
			// nothing about owner, group or DACL.
			return rsd.GetSddlForm(AccessControlSections.Audit);
		}

		public static ICollection<System.Security.AccessControl.GenericAce> GenerateGenericAces(ICollection<SecurityIdentifier> sids, TaskInfo.ReportOptions ro)
		{
			List<System.Security.AccessControl.GenericAce> gl = new List<System.Security.AccessControl.GenericAce>();
			// Exposes the same entries under the GenericAce base type, which RawAcl and similar
			// APIs accept.
			foreach (System.Security.AccessControl.CommonAce cAce in CreateAceList(sids,ro))
				gl.Add(cAce);
			return gl;
		}

		private static System.Security.AccessControl.FileSystemAuditRule Convert(System.Security.AccessControl.CommonAce ace)
		{
			return new FileSystemAuditRule(ace.SecurityIdentifier, (System.Security.AccessControl.FileSystemRights)ace.AccessMask, ace.InheritanceFlags, ace.PropagationFlags, ace.AuditFlags);
		}

		/// <summary>
		/// Turns the four option bits into at most three ACEs for one SID: one success ACE per
		/// success bit and one failure ACE holding the union of both failure masks. Example: with
		/// BadFailRecurse and GoodFailRecurse set and no success bits, creator becomes
		/// ReadAuditRights | ChangeAuditRights and a single failure ACE results.
		/// </summary>
		private static ICollection<System.Security.AccessControl.CommonAce> GetAuditFlags(TaskInfo.ReportOptions ro, System.Security.Principal.SecurityIdentifier sid)
		{
			List<System.Security.AccessControl.CommonAce> list = new List<System.Security.AccessControl.CommonAce>();
			if (((ro & TaskInfo.ReportOptions.BadSuccessRecurse) > 0))
			{
				// ObjectInherit with InheritOnly means read success applies to files beneath, not
				// to the folder that carries the entry.
				AceFlags aceFlags = AceFlags.ObjectInherit | AceFlags.InheritOnly | AceFlags.SuccessfulAccess;
				list.Add(new CommonAce(aceFlags, AceQualifier.SystemAudit, ReadAuditRights, sid, false, null));
			}
			if (((ro & TaskInfo.ReportOptions.GoodSuccessRecurse) > 0))
			{
				// Change success applies to the folder itself and is inherited by both files and
				// subfolders.
				AceFlags aceFlags = AceFlags.ObjectInherit | AceFlags.ContainerInherit | AceFlags.SuccessfulAccess;
				list.Add(new CommonAce(aceFlags, AceQualifier.SystemAudit, ChangeAuditRights, sid, false, null));
			}
			//добавляем аудит неудачных попыток одной записью
			int creator = 0;
			if (((ro & TaskInfo.ReportOptions.BadFailRecurse) > 0))
				creator |= ReadAuditRights;
			if (((ro & TaskInfo.ReportOptions.GoodFailRecurse) > 0))
				creator |= ChangeAuditRights;
			// With neither failure bit set no failure ACE is made, so options with none of the
			// four bits give an empty list.
			if (creator != 0)
			{
				AceFlags aceFlags = AceFlags.ObjectInherit | AceFlags.ContainerInherit | AceFlags.FailedAccess;
				list.Add(new CommonAce(aceFlags, AceQualifier.SystemAudit, creator, sid, false, null));
			}
			return list;
		}

		private static ICollection<System.Security.AccessControl.CommonAce> CreateAceList(ICollection<System.Security.Principal.SecurityIdentifier> sids, TaskInfo.ReportOptions ro)
		{
			// Collects through a SystemAcl (container, non-DS) rather than a plain list so
			// AddAudit can merge entries for the same SID and flags; sids.Count is only the
			// initial capacity.
			SystemAcl racl = new SystemAcl(true, false, sids.Count);
			foreach (System.Security.Principal.SecurityIdentifier sid in sids)
			{
				foreach (System.Security.AccessControl.CommonAce cAce in GetAuditFlags(ro, sid))
				{
					// AddAudit takes InheritanceFlags and PropagationFlags, which CommonAce
					// exposes as properties derived from its AceFlags.
					racl.AddAudit(cAce.AuditFlags, cAce.SecurityIdentifier, cAce.AccessMask, cAce.InheritanceFlags, cAce.PropagationFlags);
				}
			}
			//наконец выберем все, что накопили
			List<System.Security.AccessControl.CommonAce> list = new List<CommonAce>();
			// Enumerating the SystemAcl yields the entries as it stored them, after any merging.
			foreach (System.Security.AccessControl.CommonAce ace in racl)
			{
				list.Add(ace);
			}
			return list;
		}

		/// <summary>
		/// Expected audit for this instance, filled by the constructor; every instance query reads
		/// tree-type and file-type specific entries from it.
		/// </summary>
		private AceKeeper aceKeeper = new AceKeeper();

		/// <summary>
		/// Returns the existing ACL extended with the expected audit for the given tree and file
		/// type; with excludeInherited the expected entries first lose their Inherited flag, so
		/// they are added as explicit entries.
		/// </summary>
		internal RawAcl GetNewAudit(RawAcl acl, AceKeeper.TreeType treeType, AceKeeper.FileType fileType, bool excludeInherited)
		{
			ICollection<System.Security.AccessControl.CommonAce> aces = aceKeeper.GetAudit(treeType, fileType);
			if (excludeInherited)
			{
				aces = RemoveInheritedAce(aces);
			}
			return CreateAuditUnion(acl, aces);
		}

		private RawAcl CreateAuditUnion(RawAcl acl, ICollection<System.Security.AccessControl.CommonAce> aces)
		{
			//нам нужно объединить существующую выборку с возможной модификацией
			RawAcl newAcl = new RawAcl(RawAcl.AclRevision, aces.Count);
			// The dictionary keys act as a set: GenericAce equality compares the binary form, so
			// an expected ACE identical to an existing one is kept once. The bool values are never
			// read.
			Dictionary<System.Security.AccessControl.GenericAce, bool> list = new Dictionary<GenericAce, bool>();
			// With a null existing ACL the result holds only the expected entries.
			if (acl != null)
			{
				foreach (System.Security.AccessControl.GenericAce ace in acl)
					list[ace] = true;
			}
			//это будут как максимум дубликаты, что не мешает нашим решениям
			foreach (System.Security.AccessControl.GenericAce ace in aces)
				list[ace] = true;

			foreach (System.Security.AccessControl.GenericAce ace in list.Keys)
				newAcl.InsertAce(newAcl.Count, ace);

			return newAcl;
		}

		private ICollection<System.Security.AccessControl.CommonAce> RemoveInheritedAce(ICollection<System.Security.AccessControl.CommonAce> aces)
		{
			//нам нужно убрать унаследованные элементы ACLов
			List<System.Security.AccessControl.CommonAce> newAces = new List<CommonAce>(aces.Count);
			//будем копировать ACL, отчищенные от унаследовнного признака
			foreach (System.Security.AccessControl.CommonAce ace in aces)
			{
				//если признак унаследованности не обнаружен, просто пропустим его дальше
				if ((ace.AceFlags & AceFlags.Inherited) == 0)
				{
					newAces.Add(ace);
					continue;
				}
				//иначе отчистим признак унаследованности аудита и добавим в будущий ACL
				CommonAce newAce = (CommonAce)ace.Copy();
				newAce.AceFlags &= ~AceFlags.Inherited;
				newAces.Add(newAce);
			}
			return newAces;
		}

		/// <summary>
		/// Returns the expected entries that rdAcl lacks, compared as exact ACEs.
		/// </summary>
		internal ICollection<System.Security.AccessControl.GenericAce> CheckExisting(RawAcl rdAcl, AceKeeper.TreeType treeType, AceKeeper.FileType fileType)
		{
			//нам нужно узнать,есть ли уже этот ACL в существующем, в том виде, в котором он существует(т.е. наследование то наследование)
			return CheckExisting(rdAcl, aceKeeper.GetAudit(treeType, fileType));
		}

		/// <summary>
		/// Returns the entries in rdAcl that the expected audit lacks, compared as exact ACEs.
		/// </summary>
		internal ICollection<System.Security.AccessControl.GenericAce> CheckExistingUnnecessary(RawAcl rdAcl, AceKeeper.TreeType treeType, AceKeeper.FileType fileType)
		{
			//нам нужно узнать,есть ли уже этот ACL в существующем, в том виде, в котором он существует(т.е. наследование то наследование)
			return CheckExistingUnnecessary(rdAcl, aceKeeper.GetAudit(treeType, fileType));
		}

		/// <summary>
		/// An expected ACE counts as present only if an ACE with the same binary form exists, so
		/// differing inheritance or mask bits make it missing. A null actual makes every expected
		/// ACE missing; a null expected gives an empty list.
		/// </summary>
		private ICollection<System.Security.AccessControl.GenericAce> CheckExisting(RawAcl actual, ICollection<System.Security.AccessControl.CommonAce> expected)
		{
			List<System.Security.AccessControl.GenericAce> actualList = new List<System.Security.AccessControl.GenericAce>();
			if (actual != null)
			{
				foreach (System.Security.AccessControl.GenericAce ace in actual)
				{
					actualList.Add(ace);
				}
			}
			List<System.Security.AccessControl.GenericAce> unnecessaryList = new List<System.Security.AccessControl.GenericAce>();
			if (expected != null)
			{
				foreach (System.Security.AccessControl.GenericAce ace in expected)
				{
					if (!actualList.Contains(ace))
						unnecessaryList.Add(ace);
				}
			}
			return unnecessaryList;
		}

		/// <summary>
		/// Mirror of CheckExisting: keeps the actual ACEs with no identical expected ACE; a null
		/// actual gives an empty list.
		/// </summary>
		private ICollection<System.Security.AccessControl.GenericAce> CheckExistingUnnecessary(RawAcl actual, ICollection<System.Security.AccessControl.CommonAce> expected)
		{
			List<System.Security.AccessControl.GenericAce> expectedList = new List<System.Security.AccessControl.GenericAce>();
			if (expected != null)
			{
				foreach (System.Security.AccessControl.GenericAce ace in expected)
				{
					expectedList.Add(ace);
				}
			}
			List<System.Security.AccessControl.GenericAce> unnecessaryList = new List<System.Security.AccessControl.GenericAce>();
			if (actual != null)
			{
				foreach (System.Security.AccessControl.GenericAce ace in actual)
				{
					if (!expectedList.Contains(ace))
						unnecessaryList.Add(ace);
				}
			}
			return unnecessaryList;
		}

		private ICollection<System.Security.AccessControl.CommonAce> GetExpectedAudit(bool direct, bool folder, bool container)
		{
			//переходим от типа из аргументов к типу, который можно использовать в запросе к Ace кипперу
			AceKeeper.TreeType treeType = AceKeeper.TreeType.Leaf;
			if (direct)
				treeType = AceKeeper.TreeType.Direct;
			else
			{
				if (container)
					treeType = AceKeeper.TreeType.Child;
			}

			AceKeeper.FileType fileType = AceKeeper.FileType.File;
			if (folder)
				fileType = AceKeeper.FileType.Folder;

			return aceKeeper.GetAudit(treeType, fileType);
		}

		/// <summary>
		/// Compares per-SID effective rights instead of exact ACEs, so audit spread over several
		/// entries still counts; returns ACEs without inheritance flags that hold the expected bits
		/// the object lacks.
		/// </summary>
		internal ICollection<System.Security.AccessControl.GenericAce> CheckExistingEffective(RawSecurityDescriptor sd, AceKeeper.TreeType treeType, AceKeeper.FileType fileType)
		{
			List<System.Security.AccessControl.GenericAce> returnValue = new List<System.Security.AccessControl.GenericAce>();

			//create actual filesystem audit collection
			ICollection<System.Security.AccessControl.CommonAce> actualAces = SdToAceList(new CommonSecurityDescriptor(fileType == AceKeeper.FileType.Folder, false, sd));

			//calculate the actual effective audit
			Dictionary<SecurityIdentifier, int> actualSuccessEffectiveAces = AceKeeper.CalculateEffective(actualAces, AuditFlags.Success);
			Dictionary<SecurityIdentifier, int> actualFailureEffectiveAces = AceKeeper.CalculateEffective(actualAces, AuditFlags.Failure);

			//create collection to sore excess effective filesystem audit
			SystemAcl excissEffectiveAces = new SystemAcl(fileType == AceKeeper.FileType.Folder, false, actualAces.Count);

			//calculate the difference between existed and actual
			Dictionary<SecurityIdentifier, int> expectedSuccessEffectiveAces = aceKeeper.GetEffectiveAudit(treeType, fileType, AuditFlags.Success);
			
			foreach (SecurityIdentifier sid in expectedSuccessEffectiveAces.Keys)
			{
				int rights = expectedSuccessEffectiveAces[sid];

				int realRights;
				if (actualSuccessEffectiveAces.TryGetValue(sid, out realRights))
					rights = expectedSuccessEffectiveAces[sid] & ~realRights;

				// Zero means the expected rights are fully covered, so nothing is added.
				if (rights > 0)
				{
					excissEffectiveAces.AddAudit(AuditFlags.Success, sid, rights, InheritanceFlags.None, PropagationFlags.None);
				}
			}

			// Same subtraction for failure audit, added to the same SystemAcl.
			Dictionary<SecurityIdentifier, int> expectedFailureEffectiveAces = aceKeeper.GetEffectiveAudit(treeType, fileType, AuditFlags.Failure);

			foreach (SecurityIdentifier sid in expectedFailureEffectiveAces.Keys)
			{
				int rights = expectedFailureEffectiveAces[sid];

				int realRights;
				if (actualFailureEffectiveAces.TryGetValue(sid, out realRights))
					rights = expectedFailureEffectiveAces[sid] & ~realRights;

				if (rights > 0)
				{
					excissEffectiveAces.AddAudit(AuditFlags.Failure, sid, rights, InheritanceFlags.None, PropagationFlags.None);
				}
			}

			foreach (System.Security.AccessControl.CommonAce ace in excissEffectiveAces)
			{
				returnValue.Add(ace);
			}

			return returnValue;
		}

		/// <summary>
		/// Rebuilds a keeper from the object's SACL and asks the core comparison for audit present
		/// on the object but not expected.
		/// </summary>
		internal ICollection<System.Security.AccessControl.GenericAce> CheckExistingEffectiveUnnecessary2(RawSecurityDescriptor sd, AceKeeper.TreeType treeType, AceKeeper.FileType fileType)
		{
			ICollection<System.Security.AccessControl.CommonAce> actualAces = SdToAceList(new CommonSecurityDescriptor(fileType == AceKeeper.FileType.Folder, false, sd));
			AceKeeper actualAuditKeeper = new AceKeeper();
			actualAuditKeeper.InitAceList(actualAces);
			return CheckExistingEffective2(this.aceKeeper, actualAuditKeeper, treeType, fileType, true);
		}

		/// <summary>
		/// Same setup, but returns the expected audit the object lacks.
		/// </summary>
		internal ICollection<System.Security.AccessControl.GenericAce> CheckExistingEffective2(RawSecurityDescriptor sd, AceKeeper.TreeType treeType, AceKeeper.FileType fileType)
		{
			ICollection<System.Security.AccessControl.CommonAce> actualAces = SdToAceList(new CommonSecurityDescriptor(fileType == AceKeeper.FileType.Folder, false, sd));
			AceKeeper actualAuditKeeper = new AceKeeper();
			actualAuditKeeper.InitAceList(actualAces);
			return CheckExistingEffective2(this.aceKeeper, actualAuditKeeper, treeType, fileType, false);
		}

		/// <summary>
		/// Compares effective audit level by level. The actual keeper is read at Direct for the
		/// object itself and at levels 1 and 2 for its inheritable audit; the expected keeper is
		/// read at treeType and at extraDeep levels further down. removeDirect only swaps the
		/// operands: false gives expected minus actual (missing), true gives actual minus expected
		/// (excess).
		/// </summary>
		internal ICollection<System.Security.AccessControl.GenericAce> CheckExistingEffective2(AceKeeper expected, AceKeeper actual, AceKeeper.TreeType treeType, AceKeeper.FileType fileType, bool removeDirect)
		{
			//смысл в том, чтобы получить результирующий список новых ACE
			List<System.Security.AccessControl.GenericAce> returnValue = new List<System.Security.AccessControl.GenericAce>();

			//нам нужно определить, сколько дополнительных направлений рекурсии мы получим после добавления новых
			SystemAcl delta = new SystemAcl(fileType == AceKeeper.FileType.Folder, false, actual.RootFolderAceCount);

			//момимо того, типа дерева, для которого мы проверяем существующее, нам может понадобиться внести исправления в другие типы
			//заранее узнаем, сколько между ними
			uint extraDeep = 0;
			// Depth offset of the checked tree type: Direct 0, Child 1, Leaf 2.
			if (treeType == AceKeeper.TreeType.Child)
				extraDeep = 1;
			else if (treeType == AceKeeper.TreeType.Leaf)
				extraDeep = 2;

			//нам нужно рассмотреть оба режима - Success & Failure
			foreach (System.Security.AccessControl.AuditFlags auditFlag in new System.Security.AccessControl.AuditFlags[] { System.Security.AccessControl.AuditFlags.Success, System.Security.AccessControl.AuditFlags.Failure })
			{
				// The object's own audit is always read as Direct, whatever treeType is checked.
				var actualAudit = actual.GetEffectiveAudit(AceKeeper.TreeType.Direct, fileType, auditFlag);
				var expectedAudit = expected.GetEffectiveAudit(treeType, fileType, auditFlag);
				//считаем дэльту для аутпута Direct
				if (!removeDirect)
					NegativeExtract(delta, auditFlag, InheritanceFlags.None, PropagationFlags.None, expectedAudit, actualAudit);
				else
					NegativeExtract(delta, auditFlag, InheritanceFlags.None, PropagationFlags.None, actualAudit, expectedAudit);
				//для folder рассматриваем еще и файловый рекурсивный аудит
				if (fileType == AceKeeper.FileType.Folder)
				{
					// Inheritable audit on a folder: for Child (extraDeep 1), actual levels 1 and
					// 2 are compared with expected levels 2 and 3. File levels produce
					// ObjectInherit inherit-only entries, folder levels ContainerInherit
					// inherit-only entries.
					foreach (uint extraTreeType in new uint[] { 1, 2 })
					{
						actualAudit = actual.GetEffectiveAudit(SecurityInterceptor.GetTreeType(extraTreeType), AceKeeper.FileType.File, auditFlag);
						expectedAudit = expected.GetEffectiveAudit(SecurityInterceptor.GetTreeType(extraDeep + extraTreeType), AceKeeper.FileType.File, auditFlag);
						//и проворачиваем такой же расчет дэльты
						if (!removeDirect)
							NegativeExtract(delta, auditFlag, InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, expectedAudit, actualAudit);
						else
							NegativeExtract(delta, auditFlag, InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, actualAudit, expectedAudit);

						//и расчитываем дэльту теперь по уровню containInherit
						actualAudit = actual.GetEffectiveAudit(SecurityInterceptor.GetTreeType(extraTreeType), AceKeeper.FileType.Folder, auditFlag);
						expectedAudit = expected.GetEffectiveAudit(SecurityInterceptor.GetTreeType(extraDeep + extraTreeType), AceKeeper.FileType.Folder, auditFlag);
						//и проворачиваем такой же расчет дэльты
						if (!removeDirect)
							NegativeExtract(delta, auditFlag, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, expectedAudit, actualAudit);
						else
							NegativeExtract(delta, auditFlag, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, actualAudit, expectedAudit);
					}
				}
			}

			//выберем все накопленные ACE
			foreach (System.Security.AccessControl.CommonAce ace in delta)
				returnValue.Add(ace);

			// Entries for both audit flags and all levels come back in one list, as stored by the
			// SystemAcl.
			return returnValue;
		}

		/// <summary>
		/// For each SID in minuend, adds the bits absent from subtrahend with the given audit,
		/// inheritance and propagation flags; SIDs only in subtrahend are ignored. Example: minuend
		/// 0x7, subtrahend 0x5 adds an entry with 0x2, and equal masks add nothing.
		/// </summary>
		private void NegativeExtract(SystemAcl acl, AuditFlags auditFlag, InheritanceFlags inheritFlag, PropagationFlags propFlag, Dictionary<SecurityIdentifier, int> minuend, Dictionary<SecurityIdentifier, int> subtrahend)
		{
			//необходимо для всех ключей в минуенде
			foreach (SecurityIdentifier sid in minuend.Keys)
			{
				int rightsMinuend = minuend[sid];
				int rights = rightsMinuend;
				//если ключ присутствует в субтрагенде
				int rightsSubtrahend;
				if (subtrahend.TryGetValue(sid, out rightsSubtrahend))
					//то вычисляем логическое вычитание битовых флагов
					rights = rightsMinuend & ~rightsSubtrahend;
				if (rights > 0)
					acl.AddAudit(auditFlag, sid, rights, inheritFlag, propFlag);
			}
		}
	}
}
