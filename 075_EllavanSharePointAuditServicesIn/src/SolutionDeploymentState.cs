/*
 * Deployment states of a solution. Values 0 to 3 give deployment scope, with
 * GlobalAndWebApplicationDeployed at 3 standing for both 1 and 2, and a separate block from 0x10
 * to 0x13 (16 to 19) holds job states.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public enum SolutionDeploymentState
    {
        [EnumMember]
        NotDeployed = 0,
        [EnumMember]
        GlobalDeployed = 1,
        [EnumMember]
        WebApplicationDeployed = 2,
        [EnumMember]
        GlobalAndWebApplicationDeployed = 3,
        // The deployment job states the Spa core shows.
        [EnumMember]
        Deployed = 0x10,
        [EnumMember]
        DeploymentInProgress = 0x11,
        [EnumMember]
        RetractionInProgress = 0x12,
        [EnumMember]
        RetractionFailed = 0x13
    }
}
