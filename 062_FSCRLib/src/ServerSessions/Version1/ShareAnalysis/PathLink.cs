/*
 * Describes a link from a local path to the path it currently resolves to, along with the
 * candidate targets it could resolve to. The link's own LocalPath is bound to the node that owns
 * it, while the targets are separate LocalPath objects.
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.ServerSessions.Version1.ShareAnalysis
{
	[Serializable]
	public class PathLink
	{
        #region - Variables

		LocalPath localPath;
		
		LocalPath currentTarget;

		List<LocalPath> possibleTargets = new List<LocalPath>();

        #endregion //- Variables

        #region - Constructors with default initialization

        // for serialization
        PathLink() { }

        public PathLink(FSCRLib.ServerSessions.Version1.ServerAnalysis.BaseNode node)
        {
            // The new LocalPath has only its node set; ServerName and PathOnServer start null
            // until assigned.
            this.localPath = new LocalPath(node);
        }

        #endregion //- Constructors with default initialization

        #region - Properties

		public LocalPath LocalPath {
			get {
				return this.localPath;
			}
			set {
				this.localPath = value;
			}
		}

		public LocalPath CurrentTarget
		{
			get {
				return this.currentTarget;
			}
			set {
				this.currentTarget = value;
			}
		}

		public List<LocalPath> PossibleTargets {
			get {
				if(this.possibleTargets == null)
					return new List<LocalPath>();
				return this.possibleTargets;
			}
		}

        #endregion //- Properties
	}
}
