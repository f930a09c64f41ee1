/*
 * Reads and edits child elements of ESECConfiguration/CustomMessages in an XML file, each one
 * addressed by name, through its attributes or its inner text. The setters create a missing child
 * or attribute on demand. The getters return an empty string for anything missing or on error.
 * Changes reach the file only through Save. Reload loads the file again when its write time is
 * later than the last successful load.
 */
using System;
using System.IO;
using System.Xml;
using GfiLogging;

namespace ESECCrmi.Settings
{
	public class CustomMessages
	{
		private XmlDocument xmlDoc;
		private XmlNode mainNode;

		private double lastRead;

		public CustomMessages()
		{
			try
			{
				this.xmlDoc = new XmlDocument();
				this.Load();
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Internal error occurred: " + ex.Message);
			}
		}

		#region GET\SET METHODS

		public string GetProperty(string nodeName, string propertyName)
		{
			try
			{
				// nodeName is an XPath relative to CustomMessages, so when several children share
				// the name, the first match is used.
				XmlNode node = mainNode.SelectSingleNode(nodeName);
				if (node == null)
				{
					return "";
				}
				if (node.Attributes[propertyName] == null)
				{
					return "";
				}
				else
				{
					string propertyValue = node.Attributes[propertyName].Value;
					return (propertyValue == null ? "" : propertyValue);
				}
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogError("Error getting property {0} for node {1}: " + ex.Message, propertyName, nodeName);
				return "";
			}
		}

		public string GetText(string nodeName)
		{
			try
			{
				XmlNode node = mainNode.SelectSingleNode(nodeName);
				if (node == null) 
				{
					return "";
				}
				else
				{
					return node.InnerText;
				}
			} 
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogError("Error getting node text for node {0}: " + ex.Message, nodeName);
				return "";
			}
		}

		public void SetProperty(string nodeName, string propertyName, string propertyValue)
		{
			try
			{
				XmlNode node = mainNode.SelectSingleNode(nodeName);
				
				if (node == null)
				{
					// The new child is appended after any existing ones; a nodeName that is not a
					// valid element name makes CreateElement throw, which is only logged.
					node = xmlDoc.CreateElement(nodeName);
					mainNode.AppendChild(node);
				}
				
				XmlAttribute attribute = node.Attributes[propertyName];
				if (attribute == null)
				{
					attribute = xmlDoc.CreateAttribute(propertyName);
					node.Attributes.Append(attribute);
				}
				
				// Assigning through this reference changes the attribute attached to the node,
				// whether it was found or just appended.
				attribute.Value = propertyValue;
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogError("Error setting property {0} for node {1}: " + ex.Message, propertyName, nodeName);
			}
		}

		public void SetText(string nodeName, string innerText)
		{
			try
			{
				XmlNode node = mainNode.SelectSingleNode(nodeName);
				if (node == null)
				{
					node = xmlDoc.CreateElement(nodeName);
					mainNode.AppendChild(node);
				}
				// Setting InnerText replaces any child elements of the node with a single text
				// node.
				node.InnerText = innerText;
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogError("Error setting inner text for node {0}: " + ex.Message, nodeName);
			}
		}

		#endregion

		public void Reload()
		{
			try
			{
				System.IO.FileInfo fi = new FileInfo(Config.CustomMessagesXml);
				if (lastRead < fi.LastWriteTime.ToOADate())
				{
					Load();
				}
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error refreshing Xml: " + ex.Message);
			}
		}

		private void Load()
		{
			try
			{
				xmlDoc.Load(Config.CustomMessagesXml);
				// mainNode is looked up again on each load because it must belong to the freshly
				// loaded content; if the element is missing, it is null and every accessor falls
				// into its catch.
				mainNode = xmlDoc.SelectSingleNode("ESECConfiguration/CustomMessages");
				lastRead = DateTime.Now.ToOADate();
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogEntry(GFILogType.Error, "Unable to load xml: " + ex.Message);
			}
		}
		public bool Save()
		{
			try
			{
				this.xmlDoc.Save(Config.CustomMessagesXml);
				return true;
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogEntry(GFILogType.Error, "Error saving xml: " + ex.Message);
				return false;
			}

		}
	}
}
