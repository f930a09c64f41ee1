using System;
using System.Xml;

namespace ESECCrmi
{
    /// <summary>
    /// Class that handles access codes
    /// </summary>
    public class AccessCodes
    {

        private XmlDocument xmlDoc = null;

        /// <summary>
        /// Load the access codes document
        /// </summary>
        public AccessCodes()
        {
            // A failed load is logged, not rethrown, so the object is still built. If Load fails,
            // xmlDoc holds an empty document and every lookup returns "".
            try
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(Config.AccessCodesXml);
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error in access codes constructor: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Gets the description of an access code using the bitposition x as index
        /// </summary>
        /// <param name="bitPosition">The bit set in the bitmask</param>
        /// <returns>Description</returns>
        public string GetAccessCodeDescription(string bitPosition)
        {
            try
            {
                // bitPosition is matched as text against the id attribute. Any XPath exception is
                // caught below.
                XmlNode node = xmlDoc.SelectSingleNode(@"ESECConfiguration/AccessCodes/AccessCode[@id=""" + bitPosition + @"""]");

                if (node != null && node.Attributes["description"] != null)
                    return node.Attributes["description"].Value;

                // An unknown id, a missing description and an error all give "", so callers cannot
                // tell them apart.
                return "";

            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error getting access code description for bit position {0}: {1}",
                    new object[2] { bitPosition.ToString(), ex.Message });
                return "";
            }
        }

    }


}
