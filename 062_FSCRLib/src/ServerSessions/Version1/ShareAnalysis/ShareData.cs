/*
 * Groups a node's shares and the share links found between share paths, recreating either list on
 * read if it is null.
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.ServerSessions.Version1.ShareAnalysis
{	
	[Serializable]
	public class ShareData
	{
		List<ShareInfo> info = new List<ShareInfo>();

		List<ShareLink> shareLinks = new List<ShareLink>();

		public ShareData(){}

		public List<ShareInfo> Info {
			get {
				if(info == null)
					info = new List<ShareInfo>();
				return info;
			}	
		}

		public List<ShareLink> ShareLinks {
			get {
				if(shareLinks == null)
					shareLinks = new List<ShareLink>();
				return shareLinks;
			}
		}
	}
}
