/*
 * Manages the detected computers, kept as Computer elements under the ESECConfiguration root of
 * Config.DetectedComputersXml. The XmlDocument is the only store: reads and edits work on it
 * directly, and nothing reaches the file until Commit. A writing session calls Begin, which takes
 * the lock and reloads the file if it changed since the last load, then makes its edits, then ends
 * with Commit to save and release or with Cancel to release only. GetFirstComputer and
 * GetNextComputer walk the nodes with a cursor that RemoveCurrentComputer also uses.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;
using GfiLogging;

namespace ESECCrmi
{

    /// <summary> 
    /// Detected computers management.
    /// </summary>
    public class DetectedComputers {

        private XmlDocument m_xmlDoc;
        /// <summary>
        /// Node list from the latest count query. Each GetFirstComputer or GetNextComputer call
        /// refreshes it, and RemoveCurrentComputer sets it to null.
        /// </summary>
        private XmlNodeList computerNodes;
        private int m_computerIndex;
        /// <summary>
        /// Time of the last successful Load as an OLE Automation date. Save does not update it, so
        /// after a Commit the file's write time is later, and the next Begin or Reload parses the
        /// file again.
        /// </summary>
        private double m_lastRead;
        private MutexClass mutex;
        /// <summary>
        /// True between Begin and Commit or Cancel.
        /// </summary>
        private bool m_havingMutex;


        /// <summary>
        /// Loads at once; if Load fails, the failure is logged, the document stays empty, and
        /// lookups give null or false until a later load succeeds.
        /// </summary>
        public DetectedComputers() {

            m_xmlDoc = new XmlDocument();
            m_xmlDoc.XmlResolver = null;
            mutex = new MutexClass("ESECCRMI_DetectedComputers");
            Load();

        }
  
        /// <returns>Number of computer nodes.</returns>
        private int ComputerNodesCount() {

            // Queries again on every call, so the count and the nodes reflect any additions or
            // removals made since.
            computerNodes = m_xmlDoc.SelectNodes("ESECConfiguration/Computer");
            return computerNodes.Count;          
        
        }
   
        /// <summary>
        /// Move current position to first computer.
        /// </summary>
        /// <returns>The first computer, or null if there are no computers.</returns>
        public Computer GetFirstComputer() {

            try {

                // With no nodes, null is returned, the same value an error gives.
                if (ComputerNodesCount() < 1)
                    return null;

                m_computerIndex = 0;

                XmlNode curNode = computerNodes[m_computerIndex];

                Computer tmpComputer = new Computer();

                // Children are found by name, so their order inside the element does not matter. A
                // missing child makes SelectSingleNode return null, the access throws, and the
                // catch turns that into null.
                tmpComputer.ComputerGuid = curNode.SelectSingleNode("ComputerGuid").InnerText;
                tmpComputer.ComputerName = curNode.SelectSingleNode("ComputerName").InnerText;
                // DeploymentType is stored as integer text and read with int.Parse.
                // PendingDeployment goes through Convert.ToBoolean, which reads the True/False
                // text that AddComputer writes.
                tmpComputer.DeploymentType = int.Parse(curNode.SelectSingleNode("DeploymentType").InnerText);
                tmpComputer.LastDeployment = Utils.SafeConvertToDouble(curNode.SelectSingleNode("LastDeployment").InnerText);
                tmpComputer.PendingDeployment = Convert.ToBoolean(curNode.SelectSingleNode("PendingDeployment").InnerText);
                tmpComputer.PolicyGuid = curNode.SelectSingleNode("PolicyGuid").InnerText;
                tmpComputer.ScheduleDeployment = Utils.SafeConvertToDouble(curNode.SelectSingleNode("ScheduleDeployment").InnerText);

                return tmpComputer;
            }
            catch (Exception e)
            {
                GFILog.LogError("Error moving to first computer: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Move current position to next computer.
        /// </summary>
        /// <returns>The next computer, or null if there are no more computers.</returns>
        public Computer GetNextComputer() {

            try
            {
                // Pre-increment against a fresh count: from index 0 of three nodes, the calls
                // return nodes 1 and 2 and then null. A malformed node also gives null, so a loop
                // that stops on null ends there too.
                if (++m_computerIndex >= ComputerNodesCount())
                    return null;

                XmlNode curNode = computerNodes[m_computerIndex];

                Computer tmpComputer = new Computer();

                tmpComputer.ComputerGuid = curNode.SelectSingleNode("ComputerGuid").InnerText;
                tmpComputer.ComputerName = curNode.SelectSingleNode("ComputerName").InnerText;
                tmpComputer.DeploymentType = int.Parse(curNode.SelectSingleNode("DeploymentType").InnerText);
                tmpComputer.LastDeployment = Utils.SafeConvertToDouble(curNode.SelectSingleNode("LastDeployment").InnerText);
                tmpComputer.PendingDeployment = Convert.ToBoolean(curNode.SelectSingleNode("PendingDeployment").InnerText);
                tmpComputer.PolicyGuid = curNode.SelectSingleNode("PolicyGuid").InnerText;
                tmpComputer.ScheduleDeployment = Utils.SafeConvertToDouble(curNode.SelectSingleNode("ScheduleDeployment").InnerText);

                return tmpComputer;

            }
            catch (Exception e)
            {
                GFILog.LogError("Error moving to next computer: " + e.Message);
                return null;
            }

        }

        /// <summary>
        /// Determines whether the computer exists using its unique GUID as a lookup value.
        /// </summary>
        /// <param name="computerGuid">GUID associated with this computer</param>
        /// <returns></returns>
        public bool ComputerGuidExists(string computerGuid)
        {
            try
            {
                // Matches a Computer whose ComputerGuid text equals the value exactly, case
                // included. If the expression cannot be evaluated, the exception is logged and
                // false is returned, the same as not found.
                return (m_xmlDoc.SelectSingleNode("ESECConfiguration/Computer[ComputerGuid=\"" + computerGuid + "\"]") != null);
            }
            catch (Exception e)
            {
                GFILog.LogError("Error determining whether computer GUID {0} exists:  {1}", computerGuid, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Determines whether the computer exists using its name as a lookup value.
        /// </summary>
        /// <param name="computerName"></param>
        /// <returns></returns>
        public bool ComputerNameExists(string computerName)
        {
            try
            {
                return (m_xmlDoc.SelectSingleNode("ESECConfiguration/Computer[ComputerName=\"" + computerName + "\"]") != null);
            }
            catch (Exception e)
            {
                GFILog.LogError("Error determining whether computer name {0} exists:  {1}", computerName, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Appends in memory only and checks for no existing GUID or name; ComputerGuidExists can
        /// be called first. The change reaches the file on Commit.
        /// </summary>
        public bool AddComputer(Computer computer)
        {
            try
            {

                XmlElement newComputerNode = m_xmlDoc.CreateElement("Computer");
                XmlElement childNode = m_xmlDoc.CreateElement("ComputerGuid");

                childNode.InnerText = computer.ComputerGuid;
                newComputerNode.AppendChild(childNode);

                childNode = m_xmlDoc.CreateElement("ComputerName");
                childNode.InnerText = computer.ComputerName;
                newComputerNode.AppendChild(childNode);

                childNode = m_xmlDoc.CreateElement("PolicyGuid");
                childNode.InnerText = computer.PolicyGuid;
                newComputerNode.AppendChild(childNode);            

                childNode = m_xmlDoc.CreateElement("LastDeployment");
                // Doubles use en-US so the decimal separator is a dot whatever the machine's
                // culture; on reading, the text goes to Utils.SafeConvertToDouble.
                childNode.InnerText = computer.LastDeployment.ToString(new CultureInfo("en-US"));
                newComputerNode.AppendChild(childNode);

                childNode = m_xmlDoc.CreateElement("PendingDeployment");
                childNode.InnerText = computer.PendingDeployment.ToString();
                newComputerNode.AppendChild(childNode);

                childNode = m_xmlDoc.CreateElement("DeploymentType");
                childNode.InnerText = computer.DeploymentType.ToString();
                newComputerNode.AppendChild(childNode);

                childNode = m_xmlDoc.CreateElement("ScheduleDeployment");
                childNode.InnerText = computer.ScheduleDeployment.ToString(new CultureInfo("en-US"));
                newComputerNode.AppendChild(childNode);

                XmlNode documentElement = m_xmlDoc.SelectSingleNode("ESECConfiguration");
                // If the document has no ESECConfiguration root, documentElement is null,
                // AppendChild throws, and false is returned.
                documentElement.AppendChild(newComputerNode);

                return true;
            }
            catch (Exception e)
            {
                GFILog.LogError("Error adding computer {0}: {1}", computer.ComputerName, e.Message);
                return false;
            }
        }

        public bool RemoveCurrentComputer()
        {
            try
            {

                XmlNode documentElement = m_xmlDoc.SelectSingleNode("ESECConfiguration");
                // Uses the node list from the last GetFirstComputer/GetNextComputer. That list is
                // dropped here, so call GetNextComputer before removing again; the cursor steps
                // back, so GetNextComputer returns the computer that followed the removed one.
                documentElement.RemoveChild(computerNodes[m_computerIndex]);  
                computerNodes = null;
                // E.g. removing at cursor 2 moves the cursor to 1; the pre-increment in
                // GetNextComputer brings it back to 2, which now holds what was index 3. A second
                // removal without that call fails on the null list, is logged, and returns false.
                m_computerIndex--;

                return true;
            }
            catch(Exception e)
            {
                GFILog.LogError("Error removing current computer: {0}",e.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes a computer by using its GUID as a lookup value
        /// </summary>
        /// <param name="computerGuid"></param>
        /// <returns></returns>
        public bool RemoveComputerByGuid(string computerGuid)
        {
            try
            {
                XmlNode computerNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Computer[ComputerGuid=\"" + computerGuid + "\"]");
                if (computerNode == null)
                {
                    GFILog.LogError("Computer with guid {0} does not exist!", computerGuid);
                    return false;
                }
                else
                {
                    // Removes only the first match; other nodes with the same GUID stay.
                    computerNode.ParentNode.RemoveChild(computerNode); 
                    return true;
                }
            }
            catch (Exception e)
            {
                GFILog.LogError("Error removing computer with guid {0}: {1}", computerGuid, e.Message);
                return false;
            }
        }

        public bool RemoveAllComputers()
        {

            try
            {
                // RemoveAll clears the attributes as well as the child elements, so the Version
                // attribute is written back afterwards.
                m_xmlDoc.SelectSingleNode("ESECConfiguration").RemoveAll();

                XmlAttribute newAtt = m_xmlDoc.CreateAttribute("Version");
                newAtt.Value = "4.0";

                m_xmlDoc.SelectSingleNode("ESECConfiguration").Attributes.Append(newAtt);  

                return true;
            }
            catch (Exception e)
            {
                GFILog.LogError("Error removing all computers: {0}", e.Message);
                return false;
            }

       }

        public void Begin()
        {
            // Blocks until the lock is free and does not release it; every Begin needs a Commit or
            // Cancel on the same instance, or the lock stays held.
            mutex.WaitOne();
            m_havingMutex = true;

            FileInfo fileInfo = new FileInfo(Config.DetectedComputersXml);

            // Reloads only if the file was written after the last load, for example by another
            // instance; unsaved edits in this document are then replaced by the file's content.
            if (fileInfo.LastWriteTime.ToOADate() > m_lastRead)
                Load();

        }

        /// <returns>False when nothing was saved: the save failed, or Begin was not called.</returns>
        public bool Commit()
        {
            bool saved = false;
            if (m_havingMutex)
            {
                // A failed save is logged by Save and returned, and the lock is still released.
                saved = Save();
                mutex.ReleaseMutex();
                m_havingMutex = false;
            }
            return saved;
        }

        public void Cancel()
        {
            // Releases without saving. Edits already made stay in the in-memory document and are
            // written by the next Commit unless Begin reloads first.
            if (m_havingMutex)
            {
                mutex.ReleaseMutex();
                m_havingMutex = false;
            }

        }

        /// <summary>
        /// Reloads the detected computers configuration from the physical file if it has been modified.
        /// </summary>
        public void Reload()
        {
            // Unlike Begin, this takes no lock.
            try
            {
                FileInfo fileInfo = new FileInfo(Config.DetectedComputersXml);

                if (m_lastRead < fileInfo.LastWriteTime.ToOADate())
                {
                    Load();
                }
            }
            catch (Exception e)
            {
                GFILog.LogError("Error refreshing Xml: " + e.Message);
            }
        }

        /// <summary>
        /// Loads detected computers Xml 
        /// </summary>
        /// <returns></returns>
        private bool Load()
        {
            try
            {
                // On failure m_lastRead is not advanced, so the next Begin or Reload tries again.
                m_xmlDoc.Load(Config.DetectedComputersXml);
                m_lastRead = DateTime.Now.ToOADate();
                return true;
            }
            catch (Exception e)
            {
                GFILog.LogError("Error loading xml: " + e.Message);              
                return false;
            }
        }

        private bool Save()
        {            
            try
            {
                // Overwrites the whole file with the current document.
                m_xmlDoc.Save(Config.DetectedComputersXml);            
                return true;
            }
            catch (Exception e)
            {
                GFILog.LogError("Error saving xml: " + e.Message);
                return false;
            }


        }


    }

}
