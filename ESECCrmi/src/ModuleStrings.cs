/*
 * Looks up text strings in the module strings XML file, grouped by module. The constructor loads
 * the file once; SetModule picks a module element by its id, and GetString and GetFormatedString
 * then read that module's string elements by id. Each failure is logged and gives an empty string.
 */
using System.Xml;
using GfiLogging;

namespace ESECCrmi
{
    /// <summary>
    /// Module strings management.
    /// </summary>
    public class ModuleStrings
    {
        private XmlDocument doc;
        private XmlNode moduleNode;

        public ModuleStrings()
        {
            try
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(Config.ModuleStringsXml);
            }
            catch (System.Exception e)
            {
                GFILog.LogError("Internal error occurred: " + e.Message);
            }
        }

        /// <summary>
        /// Retrieves data of a module
        /// </summary>
        /// <param name="module"></param>
        public void SetModule(string module)
        {
            try
            {
                // If no module matches, moduleNode becomes null and later lookups return an empty
                // string; if the query itself throws, the previously chosen module stays selected.
                moduleNode = doc.SelectSingleNode("modulestrings/module[@id=\"" + module + "\"]");
            }
            catch (System.Exception e)
            {
                GFILog.LogError("Error selecting module {0}: " + e.Message , module);
            }
        }

        /// <summary>
        /// Gets a formatted string
        /// </summary>
        /// <param name="id"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string GetFormatedString(string id, params object[] args)
        {
            try
            {
                string msg = GetString(id);

                // E.g. the string "Copied {0} of {1}" with args 3 and 5 gives "Copied 3 of 5". A
                // placeholder with no matching argument throws FormatException, which is logged,
                // and an empty string is returned.
                return string.Format(msg, args);
            }
            catch (System.Exception e)
            {
                GFILog.LogError("Error getting formatted string {0}: " + e.Message, id);
            }

            return "";
        }

        /// <summary>
        /// Returns a string of the current module
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetString(string id)
        {
            try
            {
                XmlNode valueNode = moduleNode.SelectSingleNode("string[@id=\"" + id + "\"]");

                return valueNode.InnerText;

            }
            catch (System.Exception e)
            {
                GFILog.LogError("Error getting string {0}: " + e.Message, id);
            }

            return "";
        }
    }
}
