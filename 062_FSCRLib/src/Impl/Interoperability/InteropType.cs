/*
 * Interop settings carried through TranslateMember: pipe and result paths plus item name, type and
 * id; the item fields set Preserve for a missing read, and PersistentName is translated under the
 * name ItemId.
 */
using FSCRLib.ConfServer;

namespace FSCRLib.Impl.Interoperability
{
    class InteropType
    {
		[TranslateMember]
		internal string PipePath;
		[TranslateMember]
		internal string ResultPath;
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		internal string ItemName;

		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		internal string ItemType;

		[TranslateMember(TranslateName = "ItemId", MissingRead = TranslateMember.OnMissingRead.Preserve)]
		internal string PersistentName;
    }
}
