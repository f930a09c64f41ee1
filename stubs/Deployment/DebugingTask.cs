// Stand-in for the product's deployment library (Deployment): the task that collects an agent's
// debug logs from a remote computer. Commanding a remote computer can't be had here, so the task
// only resolves the computer's name and reports its steps through StatusChanged as
// "ResourceKey|computer" messages (keys of the agents page's resources).
using System.Net;
using ESECCrmi.DeploymentHistory;

namespace Deployment
{
    public class DebugingTask
    {
        public delegate void StatusDelegate(StatusType type, int progress, string message);

        public event StatusDelegate StatusChanged;

        /// <summary>True once the logs were collected; false after a failed run.</summary>
        public bool IsSuccessfull { get; private set; }

        /// <summary>
        /// Collects the logs of the computer, logging on as user (or with the current
        /// credentials when useCurrentCredentials is set). A name that does not resolve fails
        /// with StatusComputerOffline.
        /// </summary>
        public void ExecuteTask(string computer, bool useCurrentCredentials, string user, string password)
        {
            this.IsSuccessfull = false;
            this.Report(StatusType.Information, 10, "StatusConnectingComputer", computer);
            try
            {
                Dns.GetHostEntry(computer);
            }
            catch (System.Net.Sockets.SocketException)
            {
                this.Report(StatusType.Error, 100, "StatusComputerOffline", computer);
                return;
            }
            this.Report(StatusType.Information, 40, "StatusCollectingInformation", computer);
            this.Report(StatusType.Information, 70, "StatusCopyDebugFiles", computer);
            this.IsSuccessfull = true;
            this.Report(StatusType.Information, 100, "StatusCopyComplete", computer);
        }

        private void Report(StatusType type, int progress, string key, string computer)
        {
            if (this.StatusChanged != null)
                this.StatusChanged(type, progress, key + "|" + computer);
        }
    }
}
