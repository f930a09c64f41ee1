/*
 * Loads the logging settings XML from Config.LoggingSettingsXml, keeps its
 * ESECConfiguration/Logging element, and lets callers read or write that element's attributes or
 * text. Reload loads the file again only when its last write time is later than the last
 * successful load, and Save writes the whole document back to the same path. Edits made with
 * SetLoggingProperty stay in memory until Save, and a Reload after the file changes replaces them.
 * Every public method catches exceptions, logs them and returns "" or false instead of throwing.
 */
using System;
using System.IO;

namespace ESECCrmi.Settings
{
    /// <summary>
    /// Handle worker service logging settings
    /// </summary>
    public class LoggingSettings
    {
        private System.Xml.XmlDocument xmlDoc = null;
        /// <summary>
        /// Null when the file did not load or has no Logging element; the get and set methods then
        /// throw inside their try blocks, so they log the error and the getter returns "".
        /// </summary>
        private System.Xml.XmlNode mainNode = null;
        /// <summary>
        /// Stored as an OLE Automation date and left at 0 until the first successful load, so a
        /// later Reload loads any file that exists.
        /// </summary>
        private double lastRead = 0;

        /// <summary>
        /// Create instance
        /// </summary>
        public LoggingSettings()
        {
            try
            {
                // The document is created before Load because Load only fills it. Load logs its
                // own failures, so this catch only sees errors from creating the document.
                xmlDoc = new System.Xml.XmlDocument();
                Load();
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Internal error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the xml node info
        /// </summary>
        /// <param name="propertyName">Name of property ("" gets inner text)</param>
        /// <returns>Result or ""</returns>
        public string GetLoggingProperty(string propertyName)
        {
            try
            {
                // A null or empty name reads the element's text content instead of an attribute.
                if (String.IsNullOrEmpty(propertyName))
                    return mainNode.InnerText;
                // A missing attribute, an empty attribute and a caught error all return "", so
                // callers cannot tell them apart.
                if (mainNode.Attributes[propertyName] == null)
                    return "";
                return mainNode.Attributes[propertyName].Value;
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error getting property {0}: " + ex.Message, propertyName);
            }
            return "";
        }

        /// <summary>
        /// Sets the xml property
        /// </summary>
        /// <param name="propertyName">Property name ("" = innertext)</param>
        /// <param name="propertyValue">Value to set</param>
        public void SetLoggingProperty(string propertyName, string propertyValue)
        {
            try
            {
                if (String.IsNullOrEmpty(propertyName))
                {
                    // Setting InnerText replaces all child nodes of the element with one text
                    // node.
                    mainNode.InnerText = propertyValue;
                    return;
                }

                if (mainNode.Attributes[propertyName] == null)
                {
                    // The attribute is created from xmlDoc, the document that owns mainNode, so it
                    // can be appended to that element. An existing attribute is updated in place
                    // instead.
                    var attribute = xmlDoc.CreateAttribute(propertyName);
                    attribute.Value = propertyValue;
                    mainNode.Attributes.Append(attribute);
                }
                else
                    mainNode.Attributes[propertyName].Value = propertyValue;
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error setting property {0}: " + ex.Message, propertyName);
            }
        }

        /// <summary>
        /// Refreshes the settings from the file
        /// </summary>
        public void Reload()
        {
            try
            {
                var fi = new FileInfo(Config.LoggingSettingsXml);
                // Both sides are local times as OLE Automation dates. For example, a file written
                // one minute after the last load compares as newer and is loaded again.
                if (lastRead < fi.LastWriteTime.ToOADate())
                    Load();
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error refreshing Xml: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the xml file
        /// </summary>
        private void Load()
        {
            try
            {
                xmlDoc.Load(Config.LoggingSettingsXml);
                // lastRead changes only after xmlDoc.Load succeeds, so a failed load keeps the old
                // time and the next Reload tries again.
                lastRead = DateTime.Now.ToOADate();
                // SelectSingleNode returns null instead of throwing when the element is missing.
                mainNode = xmlDoc.SelectSingleNode("ESECConfiguration/Logging");
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Unable to load xml: " + ex.Message);
            }
        }

        /// <summary>
        /// Saves the xml back to file
        /// </summary>
        /// <returns>True on success</returns>
        public bool Save()
        {
            try
            {
                // This overwrites the same file that Load reads. A failure is logged and returned
                // as false.
                xmlDoc.Save(Config.LoggingSettingsXml);
                return true;
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error saving xml: " + ex.Message);
                return false;
            }
        }


    }
}
