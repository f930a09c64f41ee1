/*
 * Keeps the deployment history: a list of DeploymentEntry objects built from the Deployment
 * elements under the ESECConfiguration root of the file at Config.DeploymentXml, alongside the
 * XmlDocument they were parsed from. UpdateList parses the whole file into the list, and Reload
 * calls it only when the file's last write time is later than m_lastRead. The writing methods take
 * the lock, reload, change the document and the list in step, then save the whole document back to
 * the file. GetFirstDeployment and GetNextDeployment move a cursor that DeleteEntry also uses and
 * moves.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using GfiLogging;

namespace ESECCrmi.DeploymentHistory
{
    public class Deployment
    {
        /// <summary>
        /// Cursor into m_deploymentsList. GetFirstDeployment sets it, GetNextDeployment advances it
        /// and DeleteEntry steps it back, so it can be -1 after the first entry is deleted.
        /// </summary>
        private int m_deploymentIndex;
        /// <summary>
        /// Local time of the last parse or own save, as an OLE Automation date: days, with the time
        /// of day as the fraction, so 0.5 is noon. Reload compares it with the file's last write
        /// time.
        /// </summary>
        private Double m_lastRead;
        /// <summary>
        /// The writing methods edit this document and save it whole, so it has to match
        /// m_deploymentsList node for node.
        /// </summary>
        private XmlDocument m_xmlDoc = new XmlDocument();
        private List<DeploymentEntry> m_deploymentsList = new List<DeploymentEntry>();
        /// <summary>
        /// en-US culture without user overrides, used to write the time attribute so its decimal
        /// separator is always a dot, e.g. 45000.75 and not 45000,75.
        /// </summary>
        private CultureInfo cultinf;
        private MutexClass mutex;
        /// <summary>
        /// Records whether this instance holds the lock now, so the finally blocks release only
        /// what was taken.
        /// </summary>
        private bool havingMutex;

        public Deployment()
        {

            try
            {
                // A new instance has no mutex yet, so this always creates one; every instance uses
                // the same name.
                if(mutex == null)
                {
                    mutex = new MutexClass("ESEC_CRMI_Deployment");
                }

                havingMutex = false;

                cultinf = new CultureInfo("en-US", false);

                // With no resolver, loading does not fetch external resources such as DTDs named
                // in the file.
                m_xmlDoc.XmlResolver = null;

                // Fills the list at once; if the file cannot be loaded, the error is logged inside
                // UpdateList and the list stays empty.
                UpdateList();
            }
            catch (Exception e)
            {
                GFILog.LogError("Internal error occurred: " + e.Message);
            }
        }

        /// <summary>
        /// Updates the deployments list from XML
        /// </summary>
        private void UpdateList()
        {
            try
            {
                // Load runs before Clear, so a file that fails to load leaves the previous list
                // and m_lastRead unchanged, and the next Reload tries again.
                m_xmlDoc.Load(Config.DeploymentXml);
                m_deploymentsList.Clear();

                string attributeValue;

                XmlNodeList nodes = m_xmlDoc.SelectNodes("ESECConfiguration/Deployment");
                DeploymentEntry entry;

                foreach (XmlNode node in nodes)
                {
                    entry = new DeploymentEntry();

                    // A missing attribute makes the indexer return null and .Value throws; the
                    // catch logs it, the list keeps only the entries parsed before that node, and
                    // m_lastRead is not advanced.
                    attributeValue = node.Attributes["msgType"].Value;

                    switch (attributeValue)
                    {
                        case "Error":
                            entry.StatusType = StatusType.Error;
                            break;
                        case "Warning":
                            entry.StatusType = StatusType.Warning;
                            break;
                        case "Information":
                            entry.StatusType = StatusType.Information;
                            break;
                        case "None":
                            entry.StatusType = StatusType.None;
                            break;
                        // An unknown value is logged, and the entry keeps the enum's default
                        // StatusType; it is still added to the list.
                        default:
                            GFILog.LogEntry(GFILogType.Error, "Unknown message type: " + attributeValue);
                            break;
                    }


                    entry.Computer = node.Attributes["computer"].Value;

                    attributeValue = node.Attributes["deploymentType"].Value;

                    switch (attributeValue)
                    {
                        case "Install":
                            entry.DeploymentType = DeploymentType.Install;
                            break;
                        case "Update":
                            entry.DeploymentType = DeploymentType.Update;
                            break;
                        // The file word Delete maps to DeploymentType.Uninstall, and
                        // InsertSingleEntry writes Uninstall back as Delete, so the mapping
                        // round-trips.
                        case "Delete":
                            entry.DeploymentType = DeploymentType.Uninstall;
                            break;
                        default:
                            GFILog.LogEntry(GFILogType.Error, "Unknown deployment type: " + attributeValue);
                            break;
                    }

                    entry.DeploymentMessage = node.Attributes["deploymentMessage"].Value;
                    // time holds an OLE Automation date number, written by InsertSingleEntry with
                    // the en-US culture.
                    entry.DeploymentDate = Utils.SafeConvertToDouble(node.Attributes["time"].Value);

                    m_deploymentsList.Add(entry);
                }

                // Marks the list as fresh; Reload skips parsing until the file is written after
                // this moment.
                m_lastRead = DateTime.Now.ToOADate();
            }
            catch (Exception e)
            {
                GFILog.LogEntry(GFILogType.Error, "Error occurred while updating deployment list from xml: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the number of deployments
        /// </summary>
        /// <returns></returns>
        public int DeploymentCount()
        {
            // Counts the list as last loaded; the file is not read again here.
            return m_deploymentsList.Count;

        }

        /// <summary>
        /// Returns the first deployment
        /// </summary>
        /// <returns></returns>
        public DeploymentEntry GetFirstDeployment()
        {
            // Resets the cursor. Call this before GetNextDeployment: the cursor starts at 0, so a
            // first GetNextDeployment would return the second entry.
            if (m_deploymentsList.Count > 0)
            {
                m_deploymentIndex = 0;
                return m_deploymentsList[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Get the next deployment. Returns null if there are no more deployments
        /// </summary>
        /// <returns></returns>
        public DeploymentEntry GetNextDeployment()
        {
            // Pre-increment. From index 0 with three entries, the calls give indexes 1 and 2 and
            // then null; the cursor keeps growing past the end until GetFirstDeployment resets it.
            if (++m_deploymentIndex < m_deploymentsList.Count)
            {
                return m_deploymentsList[m_deploymentIndex];
            }
            else
                return null;

        }

        /// <summary>
        /// Appends a deployment entry to the end of the list
        /// and saves it to the physical file
        /// </summary>
        /// <param name="entry"></param>
        public bool InsertEntry(DeploymentEntry entry)
        {
            try
            {
                //Take the mutex (locks other threads)
                if (!havingMutex)
                {
                    // Blocks until the lock is free; the flag lets the finally block release it
                    // only when it was taken here.
                    mutex.WaitOne();
                    havingMutex = true;
                }

                // Reloaded under the lock, so entries another process saved since the last load
                // are kept when the file is written below.
                Reload();

                //Insert in memory
                if (!InsertSingleEntry(entry))
                {
                    // Returning from inside try still runs the finally block, so the lock is
                    // released.
                    return false;
                }
                //Insert in physical file
                m_xmlDoc.Save(Config.DeploymentXml);

                // The read time is set after the save, so the next Reload does not parse again the
                // file this instance just wrote.
                m_lastRead = DateTime.Now.ToOADate();

                return true;
            }
            catch (Exception e)
            {
                GFILog.LogEntry(GFILogType.Error, "Error inserting entry for computer {0}: " + e.Message, entry.Computer);
                return false;
            }
            finally
            {
                try
                {
                    if (havingMutex)
                    {
                        // Released in finally, so every path out of the method, including early
                        // returns and caught errors, frees the lock.
                        mutex.ReleaseMutex();
                        havingMutex = false;
                    }

                }
                catch (Exception e)
                {
                    GFILog.LogEntry(GFILogType.Error, "Error releasing mutex :" + e.Message);
                }

            }

        }

        /// <summary>
        /// Appends a deployment entry to the end of the list
        /// and to the XML document
        /// </summary>
        /// <param name="entry"></param>
        private bool InsertSingleEntry(DeploymentEntry entry)
        {
            // The list is appended only after the XML node is in the document, so a node that
            // cannot be built or placed leaves the list unchanged.
            try
            {
                if (m_deploymentsList != null)
                {
                    // xmlroot is null when the document has no ESECConfiguration root, for example
                    // when the file never loaded; AppendChild then throws and the catch returns
                    // false.
                    XmlNode xmlroot = m_xmlDoc.SelectSingleNode("ESECConfiguration");
                    XmlElement newNode = m_xmlDoc.CreateElement("Deployment");
                    XmlAttribute newAtt = m_xmlDoc.CreateAttribute("msgType");

                    // A StatusType outside these four cases leaves msgType appended with no value
                    // set; the same holds for deploymentType below.
                    switch (entry.StatusType)
                    {
                        case StatusType.Error:
                            newAtt.Value = "Error";
                            break;
                        case StatusType.Warning:
                            newAtt.Value = "Warning";
                            break;
                        case StatusType.Information:
                            newAtt.Value = "Information";
                            break;
                        case StatusType.None:
                            newAtt.Value = "None";
                            break;
                    }

                    newNode.Attributes.Append(newAtt);

                    newAtt = m_xmlDoc.CreateAttribute("computer");
                    newAtt.Value = entry.Computer;
                    newNode.Attributes.Append(newAtt);

                    newAtt = m_xmlDoc.CreateAttribute("deploymentType");

                    switch (entry.DeploymentType)
                    {
                        case DeploymentType.Install:
                            newAtt.Value = "Install";
                            break;
                        case DeploymentType.Update:
                            newAtt.Value = "Update";
                            break;
                        case DeploymentType.Uninstall:
                            newAtt.Value = "Delete";
                            break;
                    }

                    newNode.Attributes.Append(newAtt);

                    newAtt = m_xmlDoc.CreateAttribute("deploymentMessage");
                    newAtt.Value = entry.DeploymentMessage;
                    newNode.Attributes.Append(newAtt);

                    newAtt = m_xmlDoc.CreateAttribute("time");
                    // Written with the en-US culture so the number reads back the same on any
                    // machine, e.g. 45000.75 stays 45000.75.
                    newAtt.Value = entry.DeploymentDate.ToString(cultinf);
                    newNode.Attributes.Append(newAtt);

                    xmlroot.AppendChild(newNode);

                    //Append to the list
                    m_deploymentsList.Add(entry);

                    return true;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                GFILog.LogError("Error inserting entry: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Clears the deployment history list
        /// </summary>
        public void DeleteAllEntries()
        {
            try
            {
                try
                {
                    //Take the mutex
                    if (!havingMutex)
                    {
                        mutex.WaitOne();
                        havingMutex = true;
                    }

                    // Removes every child of the root, not only Deployment nodes. The in-memory
                    // list is cleared too.
                    XmlNode xmlroot = m_xmlDoc.SelectSingleNode("ESECConfiguration");
                    // Each pass takes the current first child until none is left, so no node is
                    // skipped as the child list shrinks.
                    while (xmlroot.FirstChild != null)
                    {
                        xmlroot.RemoveChild(xmlroot.FirstChild);
                    }
                    m_deploymentsList.Clear();

                    //Save the physical file
                    m_xmlDoc.Save(Config.DeploymentXml);
                }
                catch(Exception e)
                {
                    GFILog.LogEntry(GFILogType.Error, "Unable to delete all entries: " + e.Message);
                }
            }
            finally
            {
                try
                {
                    if (havingMutex)
                    {
                        mutex.ReleaseMutex();
                        havingMutex = false;
                    }

                }
                catch (Exception e)
                {
                    GFILog.LogEntry(GFILogType.Error, "Error releasing mutex :" + e.Message);
                }

            }            

        }

        /// <summary>
        /// Deletes current deployment entry 
        /// </summary>
        public void DeleteEntry()
        {
            try
            {
                try
                {
                    //Take the mutex
                    if (!havingMutex)
                    {
                        mutex.WaitOne();
                        havingMutex = true;
                    }

                    // Reloaded under the lock, as in InsertEntry.
                    Reload();

                    // Nodes come back in document order, the same order UpdateList used to fill
                    // the list, so the cursor addresses the same entry in both. E.g. with the
                    // cursor at 2, node 2 goes and the cursor becomes 1, so the next
                    // GetNextDeployment returns what was entry 3. An index past the end gives a
                    // null node, and the exception is logged.
                    XmlNodeList nodeslist = m_xmlDoc.SelectNodes("ESECConfiguration/Deployment");
                    nodeslist[m_deploymentIndex].ParentNode.RemoveChild(nodeslist[m_deploymentIndex]);
                    // The entry leaves the list too, so the list and the nodes stay in step; the
                    // cursor steps back, so GetNextDeployment gives the entry that followed it.
                    m_deploymentsList.RemoveAt(m_deploymentIndex--);

                    m_xmlDoc.Save(Config.DeploymentXml);
                }
                catch(Exception e)
                {
                    GFILog.LogEntry(GFILogType.Error, "Error deleting current entry: " + e.Message);
                }
            }
            finally
            {
                try
                {
                    if (havingMutex)
                    {
                        mutex.ReleaseMutex();
                        havingMutex = false;
                    }

                }
                catch (Exception e)
                {
                    GFILog.LogEntry(GFILogType.Error, "Error releasing mutex :" + e.Message);
                }

            }
        }

        public void DeleteFirstNEntries(int n)
        {
            try
            {
                // Zero or negative counts return before the lock is taken; the finally block still
                // runs but sees havingMutex false and releases nothing.
                if (n <= 0)
                    return;

                try
                {
                    //Take the mutex
                    if (!havingMutex)
                    {
                        mutex.WaitOne();
                        havingMutex = true;
                    }

                    // Reloaded under the lock, as in InsertEntry.
                    Reload();

                    XmlNode root = m_xmlDoc.SelectSingleNode("ESECConfiguration");
                    XmlNodeList deploymentsList = root.SelectNodes("Deployment");

                    // Clamps to what exists: asking for 10 with 4 Deployment nodes removes 4, and
                    // the same n drives RemoveRange.
                    if (deploymentsList.Count < n)
                        n = deploymentsList.Count;

                    XmlNode currDepNode;
                    for(int i = 0; i < n; ++i)
                    {
                        // Each pass removes the current first Deployment node, so after i passes
                        // the oldest i entries are gone; other child kinds under the root are left
                        // alone.
                        currDepNode = root.SelectSingleNode("Deployment");
                        root.RemoveChild(currDepNode);
                    }
                    // RemoveRange throws ArgumentException if the list holds fewer than n entries;
                    // the document is then not saved, and the error is logged.
                    m_deploymentsList.RemoveRange(0, n);

                    m_xmlDoc.Save(Config.DeploymentXml);
                }
                catch (Exception e)
                {
                    // Logs the clamped n, not the value the caller passed.
                    GFILog.LogEntry(GFILogType.Error, "Error deleting first {0} entries: " + e.Message, n.ToString());
                }
            }
            finally
            {
                try
                {
                    if (havingMutex)
                    {
                        mutex.ReleaseMutex();
                        havingMutex = false;
                    }

                }
                catch (Exception e)
                {
                    GFILog.LogEntry(GFILogType.Error, "Error releasing mutex :" + e.Message);
                }

            }
        }

        /// <summary>
        /// Reloads the deployment history from the physical file if it has been modified.
        /// </summary>
        public void Reload()
        {
            // Errors such as a bad path are logged, and the current list is kept.
            try
            {
                FileInfo fileInfo = new FileInfo(Config.DeploymentXml);

                // Reparses only when the file was written after the last parse or save. E.g. with
                // m_lastRead at 45000.5 (noon), a write at 45000.6 triggers UpdateList and a write
                // at 45000.4 does not.
                if (m_lastRead < fileInfo.LastWriteTime.ToOADate())
                {
                    UpdateList();
                }
            }
            catch(Exception e)
            {
                GFILog.LogError("Error refreshing Xml: " + e.Message);
            }
        }

    }
}
