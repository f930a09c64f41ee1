/*
 * Holds one deployment history record as plain get/set properties with no checks; Deployment fills
 * it from the attributes of a Deployment element and writes it back the same way.
 */
namespace ESECCrmi.DeploymentHistory
{
    /// <summary>
    /// A single entry of the deployment history
    /// </summary>
    public class DeploymentEntry
    {
        /// <summary>
        /// OLE Automation date held as a double; it is stored in the time attribute.
        /// </summary>
        private double m_date;
        private StatusType m_statusType;
        private DeploymentType m_deploymentType;
        private string m_computer;
        private string m_deploymentMsg;

        public DeploymentEntry()
        {
        }

        public double DeploymentDate
        {
            get { return m_date; }
            set { m_date = value; }
        }

        public StatusType StatusType
        {
            get { return m_statusType; }
            set { m_statusType = value; }
        }

        public string Computer
        {
            get { return m_computer; }
            set { m_computer = value; }
        }

        public DeploymentType DeploymentType
        {
            get { return m_deploymentType; }
            set { m_deploymentType = value; }
        }

        public string DeploymentMessage
        {
            get { return m_deploymentMsg; }
            set { m_deploymentMsg = value; }
        }
    }
}
