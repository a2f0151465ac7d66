/*
 * Serializable container that pairs a list of share information with a list of share links. Both
 * getters replace a null list with a new empty one and store it, so callers never receive null.
 * Before serialization, each non-null list is replaced by a fresh List copy of itself, so plain
 * List instances are written.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerAnalysis;
using System.Xml.Serialization;
using System.Security.AccessControl;
using FSCRLib.ShareAnalysis;
using FSCRLib.UFunctions;
using System.Data.SQLite;
using FSCRLib.Database;
using FSCRLib.NtApi.NativeStructures;
using FSCRLib.UFunctions.Exchange;
using System.Runtime.Serialization;

namespace FSCRLib.ShareAnalysis
{
    [Serializable]
    public class ShareData
    {
        List<ShareLink> shareLinks = new List<ShareLink>();
        List<ShareInfo> info = new List<ShareInfo>();

        public List<ShareInfo> Info
        {
            get
            {
                if (info == null) info = new List<ShareInfo>();
                return info;
            }
            set { info = value; }
        }
        public List<ShareLink> ShareLinks
        {
            get
            {
                if (shareLinks == null) shareLinks = new List<ShareLink>();
                return shareLinks;
            }
            set { shareLinks = value; }
        }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (info != null)
            {
                info = new List<ShareInfo>(info);
            }
            if (shareLinks != null)
            {
                shareLinks = new List<ShareLink>(shareLinks);
            }
        }
    }
}
