using System;
using System.Collections.Generic;
using FSCRLib.ShareAnalysis;
using FSCRLib.VolumeManagement;
using System.Runtime.Serialization;


namespace FSCRLib.ServerAnalysis
{
    /// <summary>
    /// Contains volume information that was discovered during node data collection.
    /// </summary>
    [Serializable]
    public class VolumeData
    {
        private VolumesMap volumesMap;
        private List <PathLink> pathLinks = new List<PathLink>();

        /// <summary>
        /// Initializes an instance of the VolumeData class.
        /// </summary>
        public VolumeData()
        {
        }

        /// <summary>
        /// Serialises a copy of the list rather than the live instance.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (pathLinks != null)
                pathLinks = new List <PathLink> (pathLinks);
        }

        /// <summary>
        /// Gets or sets a reference to a VolumesMap object.
        /// </summary>
        public VolumesMap VolumesMap
        {
            get { return volumesMap; }
            set { volumesMap = value; }
        }

		/// <summary>
		/// Gets a collection of PathLink objects.
		/// </summary>
		public List<PathLink> PathLinks
		{
			// Never returns null, even after a setter or deserialisation left the field null.
			get 
			{
				if (pathLinks == null)
					pathLinks = new List<PathLink>();

				return pathLinks; 
			}
			set { pathLinks = value; }
		}
	}
}
