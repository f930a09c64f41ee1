/*
 * Exposes the ESECConfiguration/Advanced element of an XML file as name-value pairs stored in its
 * attributes. An empty name addresses the element's text instead. Edits stay in memory until Save
 * writes the whole document. Reload reads the file again only when it has changed since the last
 * load.
 */
using System;
using System.IO;
using System.Xml;
using GfiLogging;

namespace ESECCrmi.Settings
{
    public class AdvancedSettings
	{
		private XmlDocument xmlDoc;
		private XmlNode mainNode;

		private double lastRead;

		public AdvancedSettings()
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

		public string GetProperty(string propertyName)
		{
			try
			{
				// A null or empty name reads the element's inner text rather than an attribute.
				if ((propertyName == null) || (propertyName == ""))
				{
					return this.mainNode.InnerText;
				}

				// If loading failed, mainNode is null; this throws, and the catch logs the error
				// and returns an empty string.
				if (mainNode.Attributes[propertyName] == null)
				{
					return "";
				}
				else
				{
					string propertyValue = mainNode.Attributes[propertyName].Value;
					return (propertyValue == null ? "" : propertyValue);
				}
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogError("Error getting property {0}: " + ex.Message, propertyName);
				return "";
			}
		}

		public void SetProperty(string propertyName, string propertyValue)
		{
			try
			{
				if ((propertyName == null) || (propertyName == ""))
				{
					this.mainNode.InnerText = propertyValue;
					return;
				}

				if (mainNode.Attributes[propertyName] == null)
				{
					// A missing attribute is created, so setting a new name adds it to the
					// element.
					XmlAttribute attribute = xmlDoc.CreateAttribute(propertyName);
					attribute.Value = propertyValue;
					mainNode.Attributes.Append(attribute);
				}
				else
				{
					mainNode.Attributes[propertyName].Value = propertyValue;
				}
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogError("Error setting property {0}: " + ex.Message, propertyName);
			}
		}

		#endregion

		public void Reload()
		{
			try
			{
				System.IO.FileInfo fi = new FileInfo(Config.AdvancedSettingsXml);
				// Save does not update lastRead, so after a Save the next Reload reads the
				// just-written file back in.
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
				this.xmlDoc.Load(Config.AdvancedSettingsXml);
				this.lastRead = DateTime.Now.ToOADate();
				// If the path is absent, mainNode becomes null, and every get or set then falls
				// into its catch.
				this.mainNode = xmlDoc.SelectSingleNode("ESECConfiguration/Advanced");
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
				this.xmlDoc.Save(Config.AdvancedSettingsXml);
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
