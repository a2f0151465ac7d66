using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Runtime.Serialization;
using FSCRLib.ClusterManagement;

namespace FSCRLib.ServerAnalysis
{
	/// <summary>
	/// Summary description for ClusterNode.
	/// </summary>
	[Serializable]
	public class ClusterNode : BaseNode
	{
		string clusterName;

		Collection<ClusterResource> resourceList = new Collection<ClusterResource>();

		public ClusterNode()
			: base()
		{
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public ClusterNode(BaseNode node)
			: base(node)
		{
		}

		/// <summary>
		/// Runs before each serialization and replaces the collection with a fresh copy backed by a
		/// List.
		/// </summary>
		[OnSerializing]
		internal void OnSerializingMethod(StreamingContext sc)
		{
			// converting the collection to List will do the serialization check for each element
			if (resourceList != null)
				resourceList = new Collection<ClusterResource>(new System.Collections.Generic.List<ClusterResource>(resourceList));
		}

		/// <summary>
		/// Cluster name.
		/// </summary>
		public string ClusterName
		{
			get { return clusterName; }
			set { clusterName = value; }
		}

		/// <summary>
		/// Every node has a ResourceList. 
		/// </summary>
		public Collection<ClusterResource> ResourceList
		{
			get
			{
				// After deserialization the field can be null, so the getter recreates an empty
				// collection instead of returning null.
				if (resourceList == null)
					resourceList = new Collection<ClusterResource>();

				return resourceList;
			}
		}

		/// <summary>
		/// Detect is it W2K Server or not.
		/// </summary>
		public bool IsW2K3()
		{
			// if node is not in cluster - fake clustername as servername
			return string.Equals(
                ClusterName, ServerData.ServerName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Try to get a resource with specified name.
		/// </summary>
		/// <param name="resourceName"> Must be not null</param>
		/// <returns>Returns null if no resource with such name.</returns>
		internal ClusterResource GetResourceByName(string resourceName)
		{
			foreach (ClusterResource resource in ResourceList)
			{
				// Resource names are compared without regard to case; the first match wins if
				// names repeat.
				if (StringComparer.OrdinalIgnoreCase.Equals(resource.ResourceName, resourceName))
					return resource;
			}

			return null;
		}

		/// <summary>
		/// Fills possible owners and current owner for this resource. If 'this' is inactive node(actually there is no getters from 'this' in the function) 
		/// function still returns all possible active owner of resource.
		/// </summary>
		/// <param name="resourceName">Resource name.</param>
		/// <param name="wmiCred">
		/// WMI credentials to connect remote machine. Use if current user is't admin. For ex. ManagmentScope 
		/// class to create system management  scope to local host. If you would like to create it to remote machine
		/// according to user credentials use 
		/// <see cref="L:WbemScripting.SWbemLocator.ConnectServer">method</see>.
		/// </param>
		/// <exception cref="NullReferenceException">Resource with such name is not exists.</exception>
		public void AddResource(string resourceName, NetworkCredential wmiCred)
		{
			// Each call connects to the cluster again. No duplicate check is done, so adding the
			// same name twice gives two entries.
			Cluster cluster = new Cluster(ClusterName, wmiCred);

			ClusterResource resource = new ClusterResource();
			resource.ResourceName = resourceName;
			// A new resource already starts with an empty owner list; clearing it again has no
			// effect.
			resource.PossibleOwners.Clear();

			foreach (string owner in cluster.FindNodesByResource(resourceName))
				resource.PossibleOwners.Add(owner);

			resource.CurrentOwner = cluster.FindActiveNodeByResource(resourceName);

            this.ResourceList.Add(resource);
		}

	} // public class ClusterNode : BaseNode
} // namespace FSCRLib.ServerAnalysis
