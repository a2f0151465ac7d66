using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using FSCRLib.Common;
namespace FSCRLib.ServerAnalysis
{
	/// <summary>
	/// Summary description for ClusterResource.
	/// </summary>
	[Serializable]
	public class ClusterResource
	{
		string resourceName;

		// indicates any node that naturally owns this resources - this is the preferred owner
		string currentOwner;

		Collection<string> possibleOwners = new Collection<string>();

		public ClusterResource()
		{
		}

		/// <summary>
		/// Runs before each serialization and replaces the owner collection with a fresh copy
		/// backed by a List.
		/// </summary>
		[OnSerializing]
		internal void OnSerializingMethod(StreamingContext sc)
		{
			// converting the collection to List will do the serialization check for each element
			if (possibleOwners != null)
				possibleOwners = new Collection<string>(new List<string>(possibleOwners));
		}

		/// <summary>
		/// Get resource name. 
		/// </summary>
		public string ResourceName
		{
			get { return resourceName; }
			set { resourceName = value; }
		}

		/// <summary>
		/// Get possibleOwners nodes.
		/// </summary>
		public Collection<string> PossibleOwners
		{
			// There is no setter; callers change the owner list in place, and it can be null only
			// after deserialization.
			get { 
				return possibleOwners;
			}
		
		}

		/// <summary>
		/// Get/Set the current owner node.
		/// </summary>
		public string CurrentOwner
		{
			get { return currentOwner; }
			set { currentOwner = value; }
		}
	} // public class ClusterResource
} // namespace FSCRLib.ServerAnalysis
