/*
 * Holds two independent integer settings, one for the writer and one for the reader, and marks
 * both with the tree translator's Preserve option for missing reads.
 */
using SCMLib.ConfServer.TreeTranslator;

namespace SCMLib.ConfServer
{
	class TwinStorageSettingsType
	{
		int m_WriterStorageBlockAr;
		int m_ReaderStorageBlockAr;

		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int WriterStorageBlockAr
		{
			get { return m_WriterStorageBlockAr; }
			set { m_WriterStorageBlockAr = value; }
		}

		/// <summary>
		/// This uses the same Preserve option as the writer value.
		/// </summary>
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int ReaderStorageBlockAr
		{
			get { return m_ReaderStorageBlockAr; }
			set { m_ReaderStorageBlockAr = value; }
		}
	}
}
