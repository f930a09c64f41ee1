using System;
using System.Xml;
using GfiLogging;
using System.IO;
using System.Globalization;

namespace ESECCrmi
{
    /// <summary>
    /// Policy list kept in the shared policies XML file, with a cursor over Policy nodes and a
    /// named mutex so several processes can edit it in turn.
    /// </summary>
    public class Policies
    {
        XmlDocument xmlDoc;
        XmlNodeList policyNodes; 
        int m_currPolicyIndex;
        double m_lastRead;
        bool m_havingMutex;
        CultureInfo cultinf;
        System.Collections.Generic.List<string> m_removedFiles = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Static so every instance in a process shares one mutex object; the name lets separate
        /// processes contend for the same lock.
        /// </summary>
        static MutexClass mutex;

        public Policies()
        {
            //Use Global mutex because we will be trying to access this file from either instance of the CRMI
            if (mutex == null)
            {
                mutex = new MutexClass("ESEC_CRMI_PolicyClass");
            }

            //En-US Culture to ensure "." (dot) for decimals.           
            cultinf = new CultureInfo("en-US", false);
            xmlDoc = new XmlDocument();

            Load();
        }

        private int PolicyNodesCount()
        {
            try
            {
                policyNodes = xmlDoc.SelectNodes("ESECConfiguration/Policies/Policy");
                return policyNodes.Count;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Internal error occurred: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns the policy GUID for the name, or an empty string when no policy has that name or
        /// the lookup fails.
        /// </summary>
        public string PolicyNameExists(string policyName)
        {
            try
            {
                XmlNode cNode = FindPolicyNode(policyName);

                if (cNode == null)
                    return "";

                return cNode.Attributes["policyGUID"].Value;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to determine whether policy with name {0} exists: " + ex.Message, policyName);
                return "";
            }
        }

        /// <summary>
        /// The first policy with exactly this name, or null. The name is matched in code, not put
        /// into the XPath.
        /// </summary>
        private XmlNode FindPolicyNode(string policyName)
        {
            foreach (XmlNode node in xmlDoc.SelectNodes("ESECConfiguration/Policies/Policy[@policyName]"))
                if (node.Attributes["policyName"].Value == policyName)
                    return node;
            return null;
        }

        public string PolicyIdExists(string policyGuid)
        {
            try
            {
                XmlNode cNode = xmlDoc.SelectSingleNode("ESECConfiguration/Policies/Policy[@policyGUID=\"" + policyGuid + "\"]");

                if (cNode == null)
                    return "";

                return cNode.Attributes["policyName"].Value;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to determine whether policy with id {0} exists: " + ex.Message, policyGuid);
                return "";
            }
        }


        /// <summary>
        /// Does not check for an existing name; callers should check PolicyNameExists first to
        /// avoid two policies with the same name. Returns 1 on success and -1 on failure.
        /// </summary>
        public int AddPolicy(string policyName)
        {
            try
            {
                Utils utils = new Utils();

                XmlElement xElm = xmlDoc.CreateElement("Policy");

                XmlAttribute xAt = xmlDoc.CreateAttribute("policyGUID");
                xAt.Value = System.Guid.NewGuid().ToString();
                xElm.Attributes.Append(xAt);

                xAt = xmlDoc.CreateAttribute("policyName");
                xAt.Value = policyName;
                xElm.Attributes.Append(xAt);

                xmlDoc.SelectSingleNode("ESECConfiguration/Policies").AppendChild(xElm);

                return 1;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to add policy {0}: " + ex.Message, policyName);
                return -1;
            }
        }

        public int RemovePolicy(string policyName)
        {
            try
            {
                XmlNode xNode = FindPolicyNode(policyName);
                // The per-policy settings file is named after the GUID with its dashes removed, so
                // the same form is used to find it.
                string policyGuid = xNode.Attributes["policyGUID"].Value.Replace("-", "");

                // The node is removed in memory only; the settings file is deleted by the Commit
                // that writes the list change, so a Cancel or a failed save keeps it.
                xNode.ParentNode.RemoveChild(xNode);
                m_removedFiles.Add(Config.PoliciesFolder + policyGuid + ".xml");

                return 1;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error removing policy {0}: " + ex.Message, policyName);
                return -1;
            }
        }

        public bool MoveFirstPolicy()
        {
            try
            {
                if (PolicyNodesCount() < 1)
                {
                    return false;
                }

                m_currPolicyIndex = 0;

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to get the first policy: " + ex.Message);
                return false;
            }
        }

        public bool MoveNextPolicy()
        {
            try
            {
                if (++m_currPolicyIndex >= PolicyNodesCount())
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to select the next policy: " + ex.Message);
                return false;
            }
        }

        public bool MoveToPolicy(string policyName)
        {
            try
            {
                for (int i = 0; i < PolicyNodesCount(); i++)
                {
                    if (policyNodes[i].Attributes["policyName"].Value == policyName)
                    {
                        m_currPolicyIndex = i;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to select the policy {0}: " + ex.Message, policyName);
                return false;
            }
        }

        public string GetProperty(string propertyName)
        {
            try
            {
                // A missing attribute throws here and is returned as an empty string after
                // logging.
                return policyNodes[m_currPolicyIndex].Attributes[propertyName].Value;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to get property {0}: " + ex.Message, propertyName);
                return "";
            }
        }

        public void SetProperty(string propertyName, string propertyValue)
        {
            try
            {
                XmlAttribute xAt = policyNodes[m_currPolicyIndex].Attributes[propertyName];
                if (xAt == null)
                {
                    xAt = xmlDoc.CreateAttribute(propertyName);
                    policyNodes[m_currPolicyIndex].Attributes.Append(xAt);
                }

                xAt.Value = propertyValue;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to set property {0}: " + ex.Message, propertyName);
            }
        }

        //Begin, Commit and Cancel Methods were added to resolve the policy data loss issue.
        //All the CRMI processes can access the Policies.xml file parallely, 
        //so in that case the Commit method will throw an exception and the Policy will not get saved
        //resulting data loss. To prevent this from happening we denote a xx.Begin() method to start working
        //on the file with exclusive access while obtaining a lock on the file.
        //Commit() will be used to save the data along with releasing the lock.
        //Cancel() will be used to undo all the modifications and release the lock.
        //These also prevents inconsistency of data in cases of parallel access to the file.
        #region Begin, Cancel and Commit.

        public void Begin()
        {
            // Blocks until no other instance or process holds the lock; each Begin must be matched
            // by Commit or Cancel, or other writers wait forever.
            mutex.WaitOne();
            m_havingMutex = true;
            // Reloads after getting the lock so edits start from whatever another process last
            // saved.
            this.Reload();
        }

        /// <summary>
        /// Returns false when the list was not saved or Begin was not called; the lock taken by
        /// Begin is released either way.
        /// </summary>
        public bool Commit()
        {
            bool saved = false;
            if (m_havingMutex)
            {
                saved = this.Save();
                //Remove the Policy Settings files of the policies removed since the last load.
                if (saved)
                {
                    foreach (string file in m_removedFiles)
                        if (File.Exists(file))
                            File.Delete(file);
                    m_removedFiles.Clear();
                }
                mutex.ReleaseMutex();
                m_havingMutex = false;
            }
            return saved;
        }

        public void Cancel()
        {
            if (m_havingMutex)
            {
                // Reloads the file before releasing the lock, so the unsaved edits are dropped.
                this.Load();
                mutex.ReleaseMutex();
                m_havingMutex = false;
            }
        }

        #endregion


        public void Reload()
        {
            try
            {                
                FileInfo fInfo = new FileInfo(Config.PoliciesXml);
                // Compares the file's write time with the time of the last load, both as OLE
                // Automation dates; the file is read again only when it changed after that load.
                if (m_lastRead < fInfo.LastWriteTime.ToOADate())
                {
                    Load();
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error refreshing Xml: " + ex.Message);            
            }
        }

        private void Load()
        {
            try
            {
                // Records the time the load started, so a write made during the load is seen as
                // newer by the next Reload.
                double started = DateTime.Now.ToOADate();
                m_removedFiles.Clear();
                xmlDoc.Load(Config.PoliciesXml);
                m_lastRead = started;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to load xml file: " + ex.Message);
            }
        }

        private bool Save()
        {
            try
            {
                xmlDoc.Save(Config.PoliciesXml);
                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error while saving xml: " + ex.Message);
                return false;
            }
        }
    }
}
