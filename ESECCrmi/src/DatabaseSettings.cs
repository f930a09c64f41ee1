using System;
using System.Xml;
using System.IO;
using ESECCrmi;
using GfiLogging;

namespace ESECCrmi
{
	/// <summary>
	/// Database settings are kept encrypted on disk; the whole file is decrypted into memory, and
	/// values are child elements of the Database configuration section.
	/// </summary>
	public class DatabaseSettings
	{
		private XmlDocument m_xmlDoc = null;
		private string xmlRoot;
		private XmlNode m_currNode = null;
		private Utils utils;

		private double m_lastRead;

		public DatabaseSettings()
		{
			this.utils = new Utils();

			this.m_xmlDoc = new XmlDocument();
			this.xmlRoot = "Settings/Configuration[@section=\"Database\"]";
			this.DecryptXml();
		}

		private void DecryptXml()
		{
			//decrypt the xml and load it into the xml document object
			try
			{
				// A failed read gives an empty string, so decryption or parsing fails and the
				// document keeps its previous contents: the text is parsed into a fresh document
				// that replaces the current one only when it parsed.
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(this.utils.DecryptStr("ENCRYPTION_KEY_PLACEHOLDER", this.ReadXml()));
				this.m_xmlDoc = xmlDoc;
				this.m_lastRead = DateTime.Now.ToOADate();
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error decrypting xml file: " + ex.Message);
			}
		}

		/// <summary>
		/// Stores the looked-up node in m_currNode as well as returning its text.
		/// </summary>
		public string GetProperty(string propertyName)
		{
			try
			{
				this.m_currNode = this.m_xmlDoc.SelectSingleNode(xmlRoot + "/" + propertyName);
				if (this.m_currNode != null)
				{
					return this.m_currNode.InnerText;
				}
				else
				{
					return "";
				}
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error getting property: " + ex.Message);
				return "";
			}
		}

		/// <summary>
		/// This function will create a new property if it should not already be there.
		/// </summary>
		/// <param name="propertyName">The name of the property to add or change</param>
		/// <param name="propertyValue">The value of the new property</param>
		/// <returns>false when the value could not be set</returns>
		public bool SetProperty(string propertyName, string propertyValue)
		{
			try
			{
				this.m_currNode = this.m_xmlDoc.SelectSingleNode(xmlRoot + "/" + propertyName);
				if (this.m_currNode != null)
				{
					this.m_currNode.InnerText = propertyValue;
				}
				else
				{
					XmlElement newNode = m_xmlDoc.CreateElement(propertyName);
					newNode.InnerText = propertyValue;
					this.m_xmlDoc.SelectSingleNode(xmlRoot).AppendChild(newNode);
				}
				return true;
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error setting property value: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// A newer file is decrypted again, which replaces any changes that have not been saved.
		/// </summary>
		public void Reload()
		{
			try
			{
				System.IO.FileInfo fi = new FileInfo(Config.DbSettingsXml);
				if (this.m_lastRead < fi.LastWriteTime.ToOADate())
				{
					this.DecryptXml();
				}
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error refreshing Xml: " + ex.Message);
			}
		}

		/// <summary>
		/// File.CreateText overwrites any existing file with the encrypted text of the whole
		/// document. Returns false when the write failed, or when no settings were loaded, in
		/// which case nothing is written.
		/// </summary>
		public bool Save()
		{
			try
			{
				if (this.m_xmlDoc.DocumentElement == null)
					return false;

				//encrypt the xml into a string
				string encryptedStr = this.utils.EncryptStr("ENCRYPTION_KEY_PLACEHOLDER", this.m_xmlDoc.InnerXml);

				//Create the file (if it doesn't exist) and open it for writing
				using (StreamWriter writer = File.CreateText(Config.DbSettingsXml))
				{
					writer.Write(encryptedStr);
					writer.Close();
				}
				return true;
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error saving xml : " + ex.Message);
				return false;
			}
		}

		private string ReadXml()
		{
			try
			{
				string str = "";

				//Open the file for reading
				using (StreamReader reader = new StreamReader(Config.DbSettingsXml))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						// Line breaks are dropped when the lines are joined, so the encrypted text
						// must not depend on them.
						str += line;
					}
				}

				return str;
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Error reading xml: " + ex.Message);
				return "";
			}
		}
	}
}
