/*
 * Holds a list of agent log entries in memory, read once at construction from the XML file named
 * by Config.MsgStorageXml and written back whole by Save. Callers walk the list with one shared
 * cursor: GetFirstAgentLog sets it to 0, GetNextAgentLog advances it, and RemoveAgentLog deletes
 * the entry under it and steps it back. AddAgentLog, RemoveAgentLog and Save hold listLockObject
 * while they change or copy the list. A failed load throws out of the constructor; other failures
 * are logged, and the cursor, add and remove calls then return null or false.
 */
using System;
using System.Collections.Generic;
using OpCommon;
using GfiLogging;
using System.Xml;
using System.IO;

namespace ESECCrmi
{
    public class DatabaseLogs
    {
        List<AgentLogsEntry> agentLogs;
        /// <summary>
        /// Set by LoadXml to the time of the last successful load, as an OLE Automation date.
        /// </summary>
        double m_lastRead;
        object listLockObject;
        /// <summary>
        /// Cursor into agentLogs; it reaches -1 when RemoveAgentLog removes the entry at index 0,
        /// and the next GetNextAgentLog brings it back to 0.
        /// </summary>
        int agentLogsIndex;

        public DatabaseLogs()
        {
            m_lastRead = 0;
            listLockObject = new object();

            agentLogs = LoadXml();
        }

        public AgentLogsEntry GetFirstAgentLog()
        {
            try
            {
                if (agentLogs.Count == 0)
                    return null;

                agentLogsIndex = 0;
                return agentLogs[0]; 
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to get the first agent log: " + ex.Message);
                return null;
            }      
        }

        /// <summary>
        /// Pre-increments the cursor: with three entries and the cursor at 0, calls return entries
        /// 1 and 2, then null once the cursor reaches 3; the cursor keeps growing on later calls.
        /// </summary>
        public AgentLogsEntry GetNextAgentLog()
        {
            try
            {
                if (++agentLogsIndex < agentLogs.Count)
                    return agentLogs[agentLogsIndex];
                else
                    return null;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to get the first agent log: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Appends in memory only, and the file changes on the next Save. An entry added while the
        /// cursor already sits past the end is not reached by GetNextAgentLog.
        /// </summary>
        public bool AddAgentLog(AgentLogsEntry agentLog)
        {
            try
            {
                lock (listLockObject)
                {
                    agentLogs.Add(agentLog);
                }

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error while adding new agent log: " + ex.Message);
                return false;
            }
        }

        public bool RemoveAgentLog()
        {
            try
            {
                // A cursor of -1 or one past the end makes the indexer throw, which lands in the
                // catch and returns false.
                AgentLogsEntry tobeRemoved = agentLogs[agentLogsIndex];
                if (tobeRemoved == null)
                {
                    GFILog.LogError("Unable to find current agent log.");
                    return false;
                }

                lock (listLockObject)
                {
                    // Removes by reference, which takes out the first occurrence; the cursor
                    // steps back, so the next GetNextAgentLog returns the entry that moved into
                    // this slot.
                    agentLogs.Remove(tobeRemoved);
                    agentLogsIndex--;
                }

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogInfo("Unable to remove current agent log: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Loads the xml and deserializes the xmldoc to a List AgentLogsEntries
        /// </summary>
        private List<AgentLogsEntry> LoadXml()
        {
            try
            {
                Serializer objSerializer = new Serializer();
                // A missing file is replaced by an empty ArrayOfAgentLogsEntry root, the name
                // XmlSerializer gives a List<AgentLogsEntry>, so a first run reads an empty list.
                if (!File.Exists(Config.MsgStorageXml))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><ArrayOfAgentLogsEntry xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"></ArrayOfAgentLogsEntry>");
                    xmlDoc.Save(Config.MsgStorageXml);
                }

                List<AgentLogsEntry> _alEntries = (List<AgentLogsEntry>)objSerializer.DeSerialize(typeof(List<AgentLogsEntry>), Config.MsgStorageXml);
                m_lastRead = DateTime.Now.ToOADate();
                return _alEntries;
            }
            catch (Exception ex)
            {
              GFILog.LogEntry(GFILogType.Error, "Unable to de-serialize xml file into a list of AgentLogsEntries: " + ex.Message);
              // Rethrown with the original as inner exception, so the constructor fails rather
              // than leaving agentLogs null.
              Exception ex1 = new Exception("Error de-serializing xml", ex);
              throw ex1;
            }
        }

        /// <summary>
        /// Saves the xml after serializing the current List of AgentLogsEntries to a xml file. 
        /// </summary>
        public void Save()
        {
            try
            {
                Serializer objSerializer = new Serializer();
                List<AgentLogsEntry> _alEntries;
                lock (listLockObject)
                {
                    // A copy is taken, so serialization runs outside the lock on a list that
                    // AddAgentLog does not change.
                    _alEntries = new List<AgentLogsEntry>(agentLogs);
                }
                // Only a result of 1 replaces the main file; any other result leaves the main file
                // as it was and the side file in place.
                int saved = objSerializer.Serialize(_alEntries, Config.MsgStorageXml + "_temp");
                if (saved == 1)
                {
                    // File.Move throws when the target exists, so the old file is deleted first.
                    if (File.Exists(Config.MsgStorageXml))
                    {
                        File.Delete(Config.MsgStorageXml);
                    }
                    File.Move(Config.MsgStorageXml + "_temp", Config.MsgStorageXml);
                }

            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error while saving xml: " + ex.Message);
            }
        }
    }
}
