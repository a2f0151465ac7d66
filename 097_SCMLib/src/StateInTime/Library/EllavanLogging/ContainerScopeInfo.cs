/*
 * A scope that adds a container identifier to the inherited component; ToString shows both for log
 * output.
 */
namespace SCMLib.StateInTime.Library.EllavanLogging
{
	public class ContainerScopeInfo : ScopeInfo, IContainerScopeInfo
	{
		#region IContainerScopeInfo Members

		public string ContainerId { get; set; }

		#endregion

		#region Overrides

		public override string ToString()
		{
			return string.Format( "{0}, {1}: {2}, {3}: {4}", "ContainerScopeInfo", "Component", Component, "ContainerId", ContainerId );
		}

		#endregion
	}
}
