/*
 * Loads the help topics XML from Config.HelpTopicsXml once, at construction. It returns the inner
 * text of a named child under the HelpTopics root, or an empty string when the node is missing or
 * the lookup fails.
 */
#region / Using Directives /

using System;
using System.Xml;
using System.Resources;
using General;

#endregion

namespace ESECCrmi
{
	/// <summary>
	/// A class for loading the HelpTopics XML and retrieving values.
	/// </summary>
	public class HelpTopics
	{
		#region / Private Data /

		private System.Xml.XmlDocument xmlDoc;
		#endregion

		public HelpTopics()
		{
			try
			{
				xmlDoc = new XmlDocument();
				Load();
			}
			catch (Exception e) 
			{
				GfiLogging.GFILog.LogError("Internal error occurred: " + e.Message);
			}
		}

		public string GetText(string nodeName)
		{
			try
			{
				XmlNode nod = this.xmlDoc.SelectSingleNode("HelpTopics/" + nodeName);
				if (nod == null)
				{			
					return "";
				}
				return nod.InnerText;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error getting node text for node {0}: " + e.Message, nodeName);
				return "";
			}			
		}

		private void Load()
		{
			try
			{
				// A load failure is only logged, leaving the document empty so every GetText call
				// returns an empty string.
				this.xmlDoc.Load(Config.HelpTopicsXml);
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Unable to load xml: " + e.Message);
			}
		}

	}
}
