/*
 * Serializable record of an item's deployment state and the details of its last deployment,
 * exposed as data members for data-contract serialization.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    [Serializable]
    [DataContract]
    public class DeploymentData
    {
        private DeploymentState mState;
        private DeployInfo mLastDeployInfo;

        /// <summary>
        /// A new record starts as NotDeployed with no deploy info.
        /// </summary>
        public DeploymentData()
        {
            State = DeploymentState.NotDeployed;
        }

        public DeploymentData(DeploymentData other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            State = other.State;
            // Copies LastDeployInfo into a new DeployInfo so the two records do not share it. A
            // null value stays null.
            LastDeployInfo = other.LastDeployInfo != null ? new DeployInfo(other.LastDeployInfo) : null;
        }

        [DataMember]
        public DeploymentState State
        {
            get { return mState; }
            set { mState = value; }
        }

        [DataMember]
        public DeployInfo LastDeployInfo
        {
            get { return mLastDeployInfo; }
            set { mLastDeployInfo = value; }
        }
    }
}
