/*
 * Keeps two omit lists, both stored in GuidId collection mode and both starting empty.
 */
using System.Collections.Generic;

using FSCRLib.ConfServer.ConfigMap2;
using FSCRLib.ConfServer.DsoMap2;
using Impl = FSCRLib.Impl;

namespace FSCRLib.ConfServer.ConfigMap2
{
    class OmitConfig
    {
        /// <summary>
        /// The field name differs from its translate name "OmitReportList", while OmitCollectList
        /// keeps its own name.
        /// </summary>
        [TranslateMember(TranslateName = "OmitReportList", CollectionsStMode = TranslateMember.CollectionsStoreMode.GuidId, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal List<OmitsListEntry> OmitStoreList = new List<OmitsListEntry>();
        [TranslateMember(CollectionsStMode = TranslateMember.CollectionsStoreMode.GuidId, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal List<OmitsListEntry> OmitCollectList = new List<OmitsListEntry>();
    }
}
