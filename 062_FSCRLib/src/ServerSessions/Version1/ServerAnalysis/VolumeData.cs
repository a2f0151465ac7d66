/*
 * Holds a server node's volume information, a volumes map plus path links, which
 * ServerSession.ConvertFrom fills from an older node's server data.
 */
using System;
using System.Collections.Generic;

using FSCRLib.ServerSessions.Version1.ShareAnalysis;
using FSCRLib.ServerSessions.Version1.VolumeManagement;

namespace FSCRLib.ServerSessions.Version1.ServerAnalysis
{
	[Serializable]
	public class VolumeData
	{
		VolumesMap volumesMap;

		List<PathLink> pathLinks = new List<PathLink>();

		public VolumeData(){}

		public VolumesMap VolumesMap {
			get {
				return this.volumesMap;
			}
			set {
				this.volumesMap = value;
			}
		}

		public List<PathLink> PathLinks {
			get {
				// Recreates the list when the field is null, so callers never get null.
				if(this.pathLinks == null){
					this.pathLinks = new List<PathLink>();
				}
				return this.pathLinks;
			}
		}
	}
}
