using System;
using System.Xml;
using GfiLogging;

namespace ESECCrmi
{
	/// <summary>
	/// Read-only cursor over File nodes and their Access nodes in Config.ShadowingXml. Move to a
	/// file before reading file properties, and call MoveFirstAccess after every file move, since
	/// accessNodes belongs to the file current at that call.
	/// </summary>
	public class Shadowing
	{
		#region Variables
		private XmlDocument m_xmlDoc;	    //holds the shadowed files document
		private XmlNodeList fileNodes;
		private int m_indexOfFileNode;
		private XmlNodeList accessNodes;
		private int m_indexOfAccessNode;
		#endregion Variables	
		#region Methods
		private int FileNodesCount()
		{
			// Re-queried on each call, and fileNodes is replaced each time.
			fileNodes = m_xmlDoc.SelectNodes("ESECConfiguration/ShadowedFiles/File");
			return fileNodes.Count;
		}

		private int AccessNodesCount()
		{
			// The XmlNodeList indexer gives null past the end, so an exhausted file cursor counts
			// as zero accesses. Before any file move fileNodes is null, and callers catch the
			// exception.
			if (fileNodes[m_indexOfFileNode] == null) {return 0;}
			accessNodes = fileNodes[m_indexOfFileNode].SelectNodes("Access");
			return accessNodes.Count;
		}
		#endregion Methods

		#region Constructors 
		/// <summary>
		/// Initializes a new instance of the Shadowing class
		/// </summary>
		public Shadowing()
		{
			try
			{
				m_xmlDoc = new XmlDocument();
				// No resolver, so external resources referenced by the document are not fetched
				// while loading.
				m_xmlDoc.XmlResolver = null;
				m_xmlDoc.Load(Config.ShadowingXml);
			}
			catch (Exception ex)
			{
				GFILog.LogError("Internal error occurred: " + ex.Message);
			}
		}
		#endregion Constructors
		#region XmlNode Methods
		/// <summary>
		/// sets the index of filenode to 0
		/// </summary>
		public bool MoveFirstFile()
		{
			try
			{
				if (FileNodesCount() < 1) {return false;}
				m_indexOfFileNode = 0;
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error moving to first file: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// increases the index of filenode to the next file node
		/// </summary>
		public bool MoveNextFile()
		{
			try
			{
				if (++m_indexOfFileNode >= FileNodesCount()) {return false;}
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error moving to next file: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// searches for a file node with the given shadowed name
		/// </summary>
		/// <param name="shadowedName">the shadowed name to find</param>
		/// <returns>true if found, else false</returns>
		public bool MoveToFile(string shadowedName)
		{
			try
			{
				if (FileNodesCount() < 1) {return false;}
				bool bFound = false;
				int i = 0;
				// On a hit the loop breaks with i at the matching node. A miss leaves the cursor
				// unchanged.
				for (i = 0; i < FileNodesCount(); i++)
				{
					if (fileNodes[i].Attributes["shadowedName"] != null && 
						fileNodes[i].Attributes["shadowedName"].Value == shadowedName)
					{
						bFound = true;
						break;
					}
				}
				if (bFound) 
				{
					m_indexOfFileNode = i;
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error moving to file {0}: " + ex.Message, shadowedName);
				return false;
			}
		}

		/// <summary>
		/// gets the file property
		/// </summary>
		/// <param name="propertyName">the property name</param>
		/// <returns>the property attribute value or the inner text if name is null or empty</returns>
		public string GetFileProperty(string propertyName)
		{
			try
			{
				// A null or empty name returns the file node's text.
				if (propertyName == null || propertyName == "") 
					{return fileNodes[m_indexOfFileNode].InnerText;}
				if (fileNodes[m_indexOfFileNode].Attributes[propertyName] != null)
					{return fileNodes[m_indexOfFileNode].Attributes[propertyName].Value;}
				return "";
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error getting file property: " + ex.Message);
				return "";
			}
		}

		/// <summary>
		/// sets the index of the current access node to 0
		/// </summary>
		/// <returns>true when there are more than 0 access nodes, else false</returns>
		public bool MoveFirstAccess()
		{
			try
			{
				if (AccessNodesCount() < 1) {return false;}
				m_indexOfAccessNode = 0;
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error moving to first access: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// increases the index of the current access node to the next access node
		/// </summary>
		/// <returns>true when there is a next access node, else false</returns>
		public bool MoveNextAccess()
		{
			try
			{
				// The index grows past the end and stays there until MoveFirstAccess.
				if (++m_indexOfAccessNode >= AccessNodesCount()) {return false;}
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error moving to next access: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// gets the access proporty attribute
		/// </summary>
		/// <param name="propertyName">the prtoperty name</param>
		/// <returns>the attribute value or inner text if name is null or empty</returns>
		public string GetAccessProperty(string propertyName)
		{
			try
			{
				// A null or empty name returns the access node's text.
				if (propertyName == null || propertyName == "") 
					{return accessNodes[m_indexOfAccessNode].InnerText;}
				if (accessNodes[m_indexOfAccessNode].Attributes[propertyName] != null)
					{return accessNodes[m_indexOfAccessNode].Attributes[propertyName].Value;}
				return "";
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error getting access property: " + ex.Message);
				return "";
			}
		}
		#endregion XmlNode Methods
	}
}
