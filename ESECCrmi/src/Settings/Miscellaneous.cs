namespace ESECCrmi.Settings
{
    public class Miscellaneous
    {
        #region Declarations

        private System.Xml.XmlDocument xmlDoc;
        private double lastRead;
        private System.Xml.XmlNode currentNode;
        private string currentModule;

        #endregion

        /// <summary>
        /// The constructor never throws. If loading fails, the document stays empty and every later
        /// SetModule returns false.
        /// </summary>
        public Miscellaneous()
        {
            try
            {
                xmlDoc = new System.Xml.XmlDocument();
                // Disables resolution of external resources such as DTDs and entities that the
                // file refers to, so loading reads only the file itself.
                xmlDoc.XmlResolver = null;
                Load();
            }
            catch (System.Exception ex)
            {
                GfiLogging.GFILog.LogError("Internal error occurred: " + ex.Message);
            }
        }

        #region Public Methods

        /// <summary>
        /// Search the given module in the XML and returns true if was found
        /// otherwise returns false.
        /// </summary>
        /// <param name="moduleName">Module to search</param>
        /// <returns></returns>
        public bool SetModule(string moduleName)
        {
            try
            {
                //Select the section inside tag ESECConfiguration
                currentModule = moduleName;
                currentNode = xmlDoc.SelectSingleNode("ESECConfiguration/" + moduleName);
                // The module name is placed directly into the XPath. A name that is not a valid
                // path throws and is logged below. A name that matches nothing leaves currentNode
                // null.
                if (currentNode != null)
                {
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                GfiLogging.GFILog.LogError("Error selecting section {0}: " + ex.Message, moduleName);
                return false;
            }
        }

        /// <summary>
        /// Returns a property from the current module.
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        /// <returns></returns>
        public string GetProperty(string propertyName)
        {
            try
            {
                // Null and empty names return "" without touching currentNode.
                if (propertyName == null || propertyName == "")
                {
                    return "";
                }

                //Search Node
                System.Xml.XmlNode xmlNodes = currentNode.SelectSingleNode(propertyName);
                // A missing property or an unset module throws here. The caught exception returns
                // "", so a missing value cannot be told apart from an empty one.
                return xmlNodes.InnerText;
            }
            catch (System.Exception ex)
            {
                GfiLogging.GFILog.LogError("Error getting property {0}: " + ex.Message, propertyName);
                return "";
            }
        }

        /// <summary>
        /// Sets a property from the current module to the XML document
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">Value of the property.</param>
        public void SetProperty(string propertyName, string propertyValue)
        {
            try
            {
                // Null or empty names are ignored without logging.
                if (propertyName == null || propertyName == "")
                {
                    return;
                }

                //Search Node
                System.Xml.XmlNode xmlNodes = currentNode.SelectSingleNode(propertyName);
                // Adds the element only when it is absent. The change stays in memory until Save
                // is called.
                if (xmlNodes == null)
                {
                    //Add node to document
                    System.Xml.XmlElement xmlElement = xmlDoc.CreateElement(propertyName);
                    xmlElement.InnerText = propertyValue;
                    // The new element is appended after the module's existing children.
                    currentNode.AppendChild(xmlElement);
                }
                else
                {
                    xmlNodes.InnerText = propertyValue;
                }
            }
            catch (System.Exception ex)
            {
                GfiLogging.GFILog.LogError("Error setting property {0}: " + ex.Message, propertyName);
            }
        }

        /// <summary>
        /// Reloads the Xml document
        /// </summary>
        public void Reload()
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(ESECCrmi.Config.MiscellaneousXml);
                // Both sides are OLE Automation dates, which count days as a double, so the
                // comparison works on fractions of a day.
                if (lastRead < fi.LastWriteTime.ToOADate())
                {
                    GfiLogging.GFILog.LogInfo("Loading XML again!");
                    Load();
                }
                else
                {
                    GfiLogging.GFILog.LogInfo("XML will be not loaded");
                }
            }
            catch (System.Exception ex)
            {
                GfiLogging.GFILog.LogError("Error refreshing Xml: " + ex.Message);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the xml file
        /// </summary>
        private void Load()
        {
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.Load(ESECCrmi.Config.MiscellaneousXml);
                xmlDoc = doc;
                // The selected module is looked up again in the document just loaded.
                if (currentNode != null)
                {
                    currentNode = xmlDoc.SelectSingleNode("ESECConfiguration/" + currentModule);
                }
                // The stamp is local time taken after loading. Reload compares the file's last
                // write time against it, so only writes made after this moment trigger a reload.
                lastRead = System.DateTime.Now.ToOADate();
            }
            catch (System.Exception ex)
            {
                GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Unable to load xml: " + ex.Message);
            }
        }

        /// <summary>
        /// Saves the xml file
        /// </summary>
        public bool Save()
        {
            try
            {
                //save document
                xmlDoc.Save(ESECCrmi.Config.MiscellaneousXml);
                // Callers learn of a failed write only through this return value.
                return true;
            }
            catch (System.Exception ex)
            {
                GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error saving xml: " + ex.Message);
                return false;
            }
        }

        #endregion
    }
}
