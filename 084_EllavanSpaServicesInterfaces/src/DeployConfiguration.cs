using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
	/// <summary>
	/// Represents Deploy Configuration.
	/// </summary>
	[Serializable]
	[DataContract]
	public class DeployConfiguration
	{
		/// <summary>
		/// The defaults are not deployed, a zero timeout and the manual method.
		/// </summary>
		public DeployConfiguration()
		{
			State = DeploymentState.NotDeployed;
			DeployTimeout = new TimeSpan(0, 0, 0);
			DeploymentMethod = DeploymentMethod.Manual;
		}

		/// <summary>
		/// LastDeployInfo is cloned when present and otherwise stays null. The other members are
		/// copied as they are.
		/// </summary>
		public DeployConfiguration(DeployConfiguration other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			State = other.State;
			TargetComputer = other.TargetComputer;
			DeployTimeout = other.DeployTimeout;
			DeploymentMethod = other.DeploymentMethod;
			LastDeployInfo = other.LastDeployInfo != null ? new DeployInfo(other.LastDeployInfo) : null;
		}

		/// <summary>
		/// Gets or sets deployment state.
		/// </summary>
		[DataMember(IsRequired = true)]
		public DeploymentState State { get; set; }

		/// <summary>
		/// Gets or sets deployment method.
		/// </summary>
		[DataMember(IsRequired = true)]
		public DeploymentMethod DeploymentMethod { get; set; }

		/// <summary>
		/// Gets or sets target computer.
		/// </summary>
		[DataMember(IsRequired = true)]
		public string TargetComputer { get; set; }

		/// <summary>
		/// Gets or sets deployment timeout.
		/// </summary>
		[XmlIgnore]
		public TimeSpan DeployTimeout { get; set; }

		/// <summary>
		/// Gets or sets deployment timeout (in ticks) for serialization.
		/// </summary>
		[XmlElement("DeployTimeout")]
		[DataMember]
		public long DelayTimeTicks
		{
			get
			{
				return DeployTimeout.Ticks;
			}
			
			set
			{
				DeployTimeout = new TimeSpan(value);
			}
		}

		[DataMember]
		public DeployInfo LastDeployInfo { get; set; }
	}

}
