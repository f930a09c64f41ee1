/*
 * Wraps the ESECConfiguration/General element of an XML file, where each setting is a child
 * element whose text is its value. Begin takes the mutex and reloads, and the setters change only
 * the in-memory document. Commit then saves and releases, or Cancel reloads and releases. Save is
 * private, so only Commit writes the file. Load parses into a new document and swaps it in only on
 * success, so a failed read keeps the previous settings.
 */
using System;
using System.Xml;
using System.IO;
using GfiLogging;

namespace ESECCrmi.Settings
{
	public class GeneralSettings
	{
		private XmlDocument xmlDoc;
		private XmlNode mainNode;
		private double lastRead;
		/// <summary>
		/// Static, so it is shared by every instance; each constructor assigns a new MutexClass to
		/// it.
		/// </summary>
		private static MutexClass mutex = null;
		private bool m_havingMutex = false;
		
		#region CONSTRUCTOR

		public GeneralSettings()
		{
			try
			{
				this.xmlDoc = new XmlDocument();
				mutex = new MutexClass("ESEC4_Crmi_GeneralSettings");

				this.Load();
			}
			catch(Exception ex)
			{
				GfiLogging.GFILog.LogError("Internal error occurred: " + ex.Message);
			}
		}

		#endregion

		#region GET\SET METHODS

		public string GetProperty(string propertyName)
		{
			try
			{
				if ((propertyName == null) || (propertyName == ""))
				{
					return "";
				}

				// A missing element leaves node null; the NullReferenceException is logged and an
				// empty string is returned.
				XmlNode node = this.mainNode.SelectSingleNode(propertyName);
				return node.InnerText;
			}
			catch(Exception ex)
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
					return;
				}

				// A new setting is appended as a child element with the value as its text.
				if (this.mainNode.SelectSingleNode(propertyName) == null)
				{
					XmlElement newNode = xmlDoc.CreateElement(propertyName);
					newNode.InnerText = propertyValue;
					mainNode.AppendChild(newNode);
				}
				else
				{
					this.mainNode.SelectSingleNode(propertyName).InnerText = propertyValue;
				}
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogError("Error setting property {0}: " + ex.Message, propertyName);
			}
		}

		#endregion GET\SET METHODS

		/// <summary>
		/// Blocks until the mutex is free; Reload then picks up what other holders committed, so
		/// edits start from the file's current contents.
		/// </summary>
		public void Begin()
		{
			mutex.WaitOne();
			m_havingMutex = true;
			Reload();
		}

		public void Commit()
		{
			// Without a preceding Begin, nothing is saved and setter changes stay only in memory.
			if (!m_havingMutex)
			{
				return;
			}
			// The result of Save is not checked, so the mutex is released whether or not the write
			// succeeded.
			Save();
			mutex.ReleaseMutex();
			m_havingMutex = false;
		}

		/// <summary>
		/// Releases the lock without saving; the in-memory edits are dropped by loading the file
		/// again.
		/// </summary>
		public void Cancel()
		{
			if (!m_havingMutex)
			{
				return;
			}
			this.Load();
			mutex.ReleaseMutex();
			m_havingMutex = false;
		}

		public void Reload()
		{
			try
			{
				System.IO.FileInfo fi = new FileInfo(Config.GeneralSettingsXml);
				if (lastRead < fi.LastWriteTime.ToOADate())
				{
					this.Load();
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
				XmlDocument doc = new XmlDocument();
				doc.Load(Config.GeneralSettingsXml);
				this.xmlDoc = doc;
				this.lastRead = DateTime.Now.ToOADate();
				this.mainNode = xmlDoc.SelectSingleNode("ESECConfiguration/General");
			}
			catch (Exception ex)
			{
				GfiLogging.GFILog.LogEntry(GFILogType.Error, "Unable to load xml: " + ex.Message);
			}
		}

		private bool Save()
		{
			try
			{
				this.xmlDoc.Save(Config.GeneralSettingsXml);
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
