/*
 * Contract for reading, changing and saving an archive investigation, and for importing, stopping
 * or clearing it.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public interface IArchiveInvestigationStoreService
    {
        void Read();
        void Update();
        void Save();
        ArchiveInvestigation ArchiveInvestigation { get; }
        CommonSettingsMetaStoreData MetaStore { get; set; }
        /// <summary>
        /// Try pattern: the returned bool says whether status holds a value.
        /// </summary>
        bool TryGetStatus(out ArchiveInvestigationStatus status);
        void Import();
        void Stop();
        void Clear();
        event EventHandler ConfigurationChanged;
        event EventHandler StatusResponseTimeout;
    }
}
