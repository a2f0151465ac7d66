/*
 * Records a share path, the share path it currently links to and the possible targets, which
 * mirrors PathLink for share-relative paths. It is built around an existing SharePath.
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.ServerSessions.Version1.ShareAnalysis
{
	[Serializable]
	public class ShareLink
	{
	    SharePath sharePath;

		SharePath currentTarget;

		List<SharePath> possibleTargets = new List<SharePath>();

        // for serialization
        ShareLink() { }

        /// <param name="sp">Create linK for SharpPath.</param>
        public ShareLink(SharePath sp)
        {
            this.sharePath = sp;
		}

		public SharePath SharePath {
			get {
				return this.sharePath;
			}
			set {
				this.sharePath = value;
			}
		}

        public SharePath CurrentTarget
        {
			get {
				return this.currentTarget;
			}
			set {
				this.currentTarget = value;
			}
		}

		public List<SharePath> PossibleTargets {
			get {
				// Recreates and keeps the list when it is null, so additions through the property
				// are retained.
				if(this.possibleTargets == null)
					this.possibleTargets = new List<SharePath>();
				return this.possibleTargets;
			}
		}
	}
}
