/*
 * Records when a deployment took place and its error text; the copy constructor copies both
 * values.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
	[Serializable]
	[DataContract]
	public class DeployInfo
	{
		public DeployInfo()
		{
			// default(DateTime) is DateTime.MinValue, which stays in place until a time is set.
			DeploymentTime = default(DateTime);
		}

		public DeployInfo(DeployInfo other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			DeploymentTime = other.DeploymentTime;
			Error = other.Error;
		}

		[DataMember]
		public DateTime DeploymentTime { get; set; }

		[DataMember]
		public string Error { get; set; }
	}
}
