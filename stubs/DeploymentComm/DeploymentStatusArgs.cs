// Stand-in for the deployment service's messages (DeploymentComm): the progress of a deployment,
// passed by the service to the status monitor plug-in and on to the consoles. Nothing here reads
// its members.
using System;

namespace DeploymentComm
{
    [Serializable]
    public class DeploymentStatusArgs
    {
    }
}
