using System;
using System.IO;
using System.Xml;
using GfiLogging;

namespace ESECCrmi
{
    /// <summary>
    /// Last check-in ("beep") time of each computer, kept in Config.BeepingXml as an OLE date
    /// string. Begin takes the named lock "ESECCRMI_Beeping" and reloads if the file changed,
    /// Commit saves and releases, and Cancel releases without saving.
    /// </summary>
    public class Beeping
    {
        private XmlDocument m_xmlDoc;
        private double m_lastRead;
        private MutexClass mutex;
        private bool m_havingMutex;

        public Beeping()
        {
            m_xmlDoc = new XmlDocument();
            m_xmlDoc.XmlResolver = null;
            mutex = new MutexClass("ESECCRMI_Beeping");
            // The first load is done without taking the lock, so readers need not call Begin.
            Load();
        }

        /// <returns>The last beep stored for the computer, or "" when it has none.</returns>
        public string GetBeep(string computerGuid)
        {
            try
            {
                XmlNode node = m_xmlDoc.SelectSingleNode("ESECConfiguration/Computer[@guid=\"" + computerGuid + "\"]");
                if (node == null)
                    return "";
                return node.Attributes["lastBeep"].Value;
            }
            catch (Exception e)
            {
                GFILog.LogError("Error getting beep of computer {0}: {1}", computerGuid, e.Message);
                return "";
            }
        }

        /// <summary>
        /// Adds or replaces the computer's last beep in memory; Commit writes it.
        /// </summary>
        public bool SetBeep(string computerGuid, string lastBeep)
        {
            try
            {
                XmlElement node = (XmlElement)m_xmlDoc.SelectSingleNode("ESECConfiguration/Computer[@guid=\"" + computerGuid + "\"]");
                if (node == null)
                {
                    node = m_xmlDoc.CreateElement("Computer");
                    node.SetAttribute("guid", computerGuid);
                    m_xmlDoc.SelectSingleNode("ESECConfiguration").AppendChild(node);
                }
                node.SetAttribute("lastBeep", lastBeep);
                return true;
            }
            catch (Exception e)
            {
                GFILog.LogError("Error setting beep of computer {0}: {1}", computerGuid, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Blocks until the lock is free. A newer file replaces the whole document, discarding any
        /// edits not yet committed.
        /// </summary>
        public void Begin()
        {
            mutex.WaitOne();
            m_havingMutex = true;

            FileInfo fileInfo = new FileInfo(Config.BeepingXml);

            if (fileInfo.LastWriteTime.ToOADate() > m_lastRead)
                Load();
        }

        public void Commit()
        {
            if (m_havingMutex)
            {
                Save();
                mutex.ReleaseMutex();
                m_havingMutex = false;
            }
        }

        /// <summary>
        /// Releases the lock only. In-memory edits are not rolled back.
        /// </summary>
        public void Cancel()
        {
            if (m_havingMutex)
            {
                mutex.ReleaseMutex();
                m_havingMutex = false;
            }
        }

        private bool Load()
        {
            try
            {
                m_xmlDoc.Load(Config.BeepingXml);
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
                m_xmlDoc.Save(Config.BeepingXml);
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
