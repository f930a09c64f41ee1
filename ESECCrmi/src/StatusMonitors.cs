/*
 * Holds a per-computer record and navigates a status-monitor layout read from
 * Config.StatusMonitorXml. StatusMonitor walks a Pages/Page element, its Column children, then the
 * Panel children of the current column. SelectPage must succeed first, and a column must be chosen
 * before panels are counted or moved. Attribute reads and writes act on the current column or
 * panel. Each count call re-queries its list. Reload reloads the file only when it was written
 * after the last load, and changes stay in memory until Save.
 */
#region / Using Directives /

using System;
using System.Xml;
using System.IO;

#endregion

namespace ESECCrmi
{
	/// <summary>
	/// Data holder for one computer. Under XmlSerializer, the two IsNullable properties write a
	/// null as a nil-marked element instead of leaving the element out.
	/// </summary>
	[Serializable]
	public class Computer
	{
		private string m_computerGuid;

		public string ComputerGuid
		{
			get
			{
				return m_computerGuid;
			}
			set
			{
				m_computerGuid = value;
			}
		}

		private string m_computerName;

		public string ComputerName
		{
			get
			{
				return m_computerName;
			}
			set
			{
				m_computerName = value;
			}
		}

        private string m_policyGuid;

        public string PolicyGuid
        {
            get
            {
                return m_policyGuid;
            }
            set
            {
                m_policyGuid = value;
            }
        }

		private double m_lastDeployment;

		public double LastDeployment
		{
			get
			{
				return m_lastDeployment;
			}
			set
			{
				m_lastDeployment = value;
			}
		}

		private bool m_pendingDeployment;

		public bool PendingDeployment
		{
			get
			{
				return m_pendingDeployment;
			}
			set
			{
				m_pendingDeployment = value;
			}
		}

        private int m_deploymentType;

        public int DeploymentType
        {
            get
            {
                return m_deploymentType;
            }
            set
            {
                m_deploymentType = value;
            }
        }

        private double m_scheduleDeployment;

        public double ScheduleDeployment
        {
            get
            {
                return m_scheduleDeployment;
            }
            set
            {
                m_scheduleDeployment = value;
            }
        }


        private string m_extraData;

        [System.Xml.Serialization.XmlElement(IsNullable=true)]
        public string ExtraData
        {
            get
            {
                return m_extraData;
            }
            set
            {
                m_extraData = value;
            }
        }

        private string m_invalidLicense;

        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public string InvalidLicense
        {
            get
            {
                return m_invalidLicense;
            }
            set
            {
                m_invalidLicense = value;
            }
        }
	}

	/// <summary>
	/// Gets data for the status monitors
	/// </summary>
	public class StatusMonitor
    {
        #region / Private Data /

        /// <summary>
        /// Xml document
        /// </summary>
        private System.Xml.XmlDocument xmlDoc;

        /// <summary>
        /// Main node
        /// </summary>
        private System.Xml.XmlNode mainNode;

        /// <summary>
        /// OLE Automation date of the last successful Load, compared by Reload with the file's last
        /// write time in the same unit.
        /// </summary>
        private double lastRead;

        /// <summary>
        /// List of column nodes
        /// </summary>
        private System.Xml.XmlNodeList columnNodes;

        /// <summary>
        /// Index in 'columnsNodes'
        /// </summary>
        private int m_indexOfColumnNodes;

        /// <summary>
        /// List of panels for the current column node
        /// </summary>
        private System.Xml.XmlNodeList panelNodes;

        /// <summary>
        /// Index into panelNodes. Neither this nor the column index is reset by SelectPage, so
        /// MoveFirstColumn or MoveToColumn, then a panel move, must follow a page change.
        /// </summary>
        private int m_indexOfPanelNodes;

        #endregion

		public StatusMonitor()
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

		public int ColumnCount()
		{
			try
			{
				// mainNode is null until SelectPage succeeds; the resulting exception is caught
				// and 0 returned.
				columnNodes = mainNode.SelectNodes("Column");
				return columnNodes.Count;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error determining column count: " + e.Message);
				return 0;
			}
		}

		public int PanelCount()
		{
			try
			{
				// Uses the column list from the last ColumnCount call. After SelectPage without a
				// column move, this still reads a column of the previous page.
				panelNodes = columnNodes[this.m_indexOfColumnNodes].SelectNodes("Panel");
				return panelNodes.Count;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error determining panel count: " + e.Message);
				return 0;
			}
		}

		public bool SelectPage(string pageId)
		{
			try
			{
				// A failed lookup sets mainNode to null, so column calls return 0 or false until a
				// page is found.
				mainNode = xmlDoc.SelectSingleNode("ESECConfiguration/Pages/Page[@id=\"" + pageId + "\"]");

				if (mainNode == null)
					return false;

				return true;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error selecting page {0}: " + e.Message, pageId);
				return false;
			}			
		}

		public bool MoveFirstColumn()
		{
			try
			{
				if (this.ColumnCount() < 1)
					return false;

				m_indexOfColumnNodes = 0;
				return true;

			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error selecting the first column: " + e.Message);
				return false;
			}
		}

		public bool MoveNextColumn()
		{		
			try
			{ 
				// Example: with 2 columns the index goes 0, then 1 (true), then 2 (false). At 2
				// the column getter finds no node and returns "", and SetColumnProperty does
				// nothing.
				if (++m_indexOfColumnNodes >= this.ColumnCount())
				{
					return false;
				}

				return true;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error selecting the next column: " + e.Message);
				return false;
			}
		}

		public bool MoveToColumn(string columnId)
		{
			try
			{
                // ColumnCount runs on every pass and re-queries the columns. A Column without an
                // id attribute throws, ending the search with false.
                for (int i = 0; i < ColumnCount(); i++)
                {
                    if (columnNodes[i].Attributes["id"].Value == columnId)
                    {
                        m_indexOfColumnNodes = i;
                        return true;
                    }
                }

                return false;

			}
			catch (Exception e)
			{

				GfiLogging.GFILog.LogError("Error selecting the column {0}: " + e.Message, columnId);
				return false;
			}
		}

		public string GetColumnProperty(string propertyName)
		{
			try
			{
				XmlAttribute attr = columnNodes[m_indexOfColumnNodes].Attributes[propertyName];
				if (attr == null)
					return "";

				return attr.Value;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error getting the column property {0}: " + e.Message, propertyName);
				return "";
			}
		}

		public void SetColumnProperty(string propertyName, string propertyValue)
		{
			try
			{
				XmlAttribute attr = columnNodes[m_indexOfColumnNodes].Attributes[propertyName];

				// Creates the attribute when missing, so this call both adds and updates. Errors
				// are only logged, and nothing tells the caller.
				if (attr == null)
				{
					attr = xmlDoc.CreateAttribute(propertyName);
					columnNodes[m_indexOfColumnNodes].Attributes.Append(attr);
				}

				attr.Value = propertyValue;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error setting the column property {0}: " + e.Message, propertyName);
			}
		}

		public bool MoveFirstPanel()
		{
			try
			{
				if (this.PanelCount() < 1)
					return false;

				m_indexOfPanelNodes = 0;
				return true;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error selecting the first panel: " + e.Message);
				return false;
			}
		}

		public bool MoveNextPanel()
		{		
			try
			{ 
				if (++m_indexOfPanelNodes >= this.PanelCount())
					return false;

				return true;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error selecting the next panel: " + e.Message);
				return false;
			}
		}

		public bool MoveToPanel(string panelId)
		{
			try
			{
                // Same search as MoveToColumn, over the panels of the current column; a Panel
                // without id ends it with false.
                for (int i = 0; i < PanelCount(); i++)
                {
                    if (panelNodes[i].Attributes["id"].Value == panelId)
                    {
                        m_indexOfPanelNodes = i;
                        return true;
                    }
                }

                return false;

			}
			catch (Exception e)
			{

				GfiLogging.GFILog.LogError("Error selecting the panel {0}: " + e.Message, panelId);
				return false;
			}
		}

		public string GetPanelProperty(string propertyName)
		{
			try
			{
				XmlAttribute attr = panelNodes[m_indexOfPanelNodes].Attributes[propertyName];
				if (attr == null)
					return "";

				return attr.Value;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error getting the panel property {0}: " + e.Message, propertyName);
				return "";
			}
		}

		public void SetPanelProperty(string propertyName, string propertyValue)
		{
			try
			{
				XmlAttribute attr = panelNodes[m_indexOfPanelNodes].Attributes[propertyName];

				if (attr == null)
				{
					// As with columns, a missing attribute is added, and the change stays in
					// memory until Save.
					attr = xmlDoc.CreateAttribute(propertyName);
					panelNodes[m_indexOfPanelNodes].Attributes.Append(attr);
				}

				attr.Value = propertyValue;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error setting the panel property {0}: " + e.Message, propertyName);
			}
		}


		public void Reload()
		{
			try
			{
				FileInfo fi = new FileInfo(Config.StatusMonitorXml);
				// Both sides are OLE Automation dates, so a plain numeric compare orders them by
				// time.
				if (lastRead < fi.LastWriteTime.ToOADate())
				{
					// Load refills the same document, so cached page, column and panel nodes
					// belong to the old content and SelectPage and the moves must be repeated.
					Load();
				}
					
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error refreshing Xml: " + e.Message);
			}
		}

		private void Load()
		{
			try
			{
				xmlDoc.Load(Config.StatusMonitorXml);
				// lastRead only moves on success, so after a failed load each Reload tries again
				// while the file stays newer than the last good read.
				this.lastRead = DateTime.Now.ToOADate();
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Unable to load xml: " + e.Message);
			}
		}

		public bool Save()
		{
			try
			{
				// Writes the whole document back, including attributes added by the set methods;
				// on failure it logs and returns false.
				xmlDoc.Save(Config.StatusMonitorXml);
				
				return true;

			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error saving xml: " + e.Message);
				return false;
			}
		}
	}
}
