using System;
using System.Xml;
using GfiLogging;

namespace ESECCrmi
{
	/// <summary>
	/// exists to access a xml file that contains options stored as child nodes of its root node.
	/// </summary>
	public class Updates
	{
		private XmlDocument m_xmlDoc;

		/// <summary>
		/// constructor
		/// </summary>
		public Updates()
		{
			try
			{
				m_xmlDoc = new XmlDocument();
				this.LoadXml();
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Internal error occurred: " + ex.Message);
			}
		}

		/// <summary>
		/// this function allows for get operations on the options in the xml file
		/// </summary>
		/// <param name="propertyName">the name of the option (i.e. RunCrmStartup)</param>
		/// <returns>the value of the option as string. Returns string.Empty if any errors occured when getting the option</returns>
		public string GetProperty(string propertyName)
		{
			try
			{
				// The name is used as an XPath expression under the root, so it may also be a
				// nested path such as A/B.
				XmlNode node = this.m_xmlDoc.SelectSingleNode("ESECConfiguration/" + propertyName);
				if (node == null)
				{
					return "";
				}
				return node.InnerText;
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error getting property {0}: " + ex.Message, propertyName);
				return "";
			}
		}

		/// <summary>
		/// this allows for the setting of the features in the xml file.  If the feature doesn't already
		/// exist, the feature is automatically added.
		/// </summary>
		/// <param name="propertyName">the name of the option (i.e. RunCrmStartup)</param>
		/// <param name="propertyValue">the value to set the option to</param>
		public bool SetProperty(string propertyName, string propertyValue)
		{
			try
			{
				XmlNode node = this.m_xmlDoc.SelectSingleNode("ESECConfiguration/" + propertyName);
				if (node == null)
				{
					// CreateElement needs a plain element name, so a nested path that is missing
					// throws and the method returns false.
					XmlElement newNode = m_xmlDoc.CreateElement(propertyName);
					newNode.InnerText = propertyValue;
					this.m_xmlDoc.SelectSingleNode("ESECConfiguration").AppendChild(newNode);
				}
				else
				{
					node.InnerText = propertyValue;
				}
				return true;
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogError("Error setting licensing option {0}: " + ex.Message, propertyName);
				return false;
			}
		}

		/// <summary>
		/// load the xml file containing the features into the m_xmlDoc xml object
		/// </summary>
		private void LoadXml()
		{
			try
			{
				// There is no change-time tracking, so this file is read only once, when the
				// object is built.
				this.m_xmlDoc.Load(Config.UpdatesXml);
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogEntry(GFILogType.Error, "Error loading xml: " + ex.Message);
			}
		}
		/// <summary>
		/// saves the m_xmlDoc file to disc
		/// </summary>
		/// <returns>boolean value of if the save was successful</returns>
		public bool Save()
		{
			try
			{
				this.m_xmlDoc.Save(Config.UpdatesXml);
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
