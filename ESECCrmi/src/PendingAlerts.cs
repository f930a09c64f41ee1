/*
 * Keeps users, each with message ids, plus events with free-form attributes, in the XML file at
 * Config.AlertsXml. Users and events each have a cursor. The First and Next methods walk the lists
 * cached by the count properties, and the GoTo methods jump by attribute. Message and
 * event-property calls act on a cursor or on a user looked up by name. Edits stay in memory and
 * reach the file only through Save or RemoveUser. Failures are logged and reported as "", null or
 * negative codes instead of thrown.
 */
#region / Using Directives /

using System;
using System.Xml;

#endregion

namespace ESECCrmi
{
	/// <summary>
	/// Pairs a relative name with XML text as two settable strings; the Serializable attribute lets
	/// runtime serializers copy both fields.
	/// </summary>
	[Serializable]
	public class XMLFileInfo 
	{
		private string m_relativeName;

		public string RelativeName
		{
			get
			{
				return m_relativeName;
			}
			set
			{
				m_relativeName = value;
			} 
		}

		private string m_xmlData;

		public string XmlData
		{
			get
			{
				return m_xmlData;
			}
			set
			{
				m_xmlData = value;
			}
		}
	}

	public class PendingAlerts
	{
		#region / Private Data /

		private System.Xml.XmlDocument m_xmlDoc;

		/// <summary>
		/// User cursor set by GetFirstUserNode, GetNextUserNode and GoToUserNode and read by
		/// GetUserMessageIDs. After WaitOne swaps in a new document, it still points into the old
		/// one until moved again.
		/// </summary>
		private System.Xml.XmlNode m_currUser;

		private System.Xml.XmlNode m_currEvent;

		/// <summary>
		/// Refreshed by every UsersCount read. The user cursor methods read UsersCount just before
		/// indexing, so they index the current list.
		/// </summary>
		private System.Xml.XmlNodeList userNodes;

		private System.Xml.XmlNodeList eventNodes;

		/// <summary>
		/// Position in userNodes; GetFirstUserNode sets it to 0 and GetNextUserNode pre-increments
		/// it.
		/// </summary>
		private int userIndex;

		private int eventIndex;

		private MutexClass mutex;

		#endregion

		public long UsersCount
		{
			get
			{
				try
				{
					// Re-queried on each read, so the count reflects users added or removed in
					// memory since the last read.
					userNodes = m_xmlDoc.SelectNodes("ESECConfiguration/Users/User");

					if (userNodes == null)
						return 0;
					else
						return userNodes.Count;
				}
				catch (Exception e)
				{
					GfiLogging.GFILog.LogError("Error getting user count: " + e.Message);
					return 0;
				}
			}
		}

		public long EventsCount
		{
			get
			{
				try
				{
					eventNodes = m_xmlDoc.SelectNodes("ESECConfiguration/Events/Event");

					if (eventNodes == null)
						return 0;
					else
						return eventNodes.Count;
				}
				catch (Exception e)
				{
					GfiLogging.GFILog.LogError("Error getting events count: " + e.Message);
					return 0;
				}
			}
		}

		/// <summary>
		/// The named mutex "ESEC_CRMI_Alerts" is shared across processes; callers bracket
		/// read-modify-save with WaitOne and ReleaseMutex. The file is reloaded once the lock is
		/// held, so the edits start from what other processes saved; a failed load keeps the
		/// previous document.
		/// </summary>
		public void WaitOne()
		{
			mutex.WaitOne();
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(Config.AlertsXml);
				m_xmlDoc = xmlDoc;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error loading xml: " + e.Message);
			}
		}

		public void ReleaseMutex()
		{
			mutex.ReleaseMutex();
		}

		public PendingAlerts()
		{
			try
			{
				m_xmlDoc = new XmlDocument();
				// The mutex is created before the load, so WaitOne works even when loading throws.
				mutex = new MutexClass("ESEC_CRMI_Alerts");
				// If this load throws, the empty document remains and both count properties return
				// 0, since SelectNodes finds nothing.
				m_xmlDoc.Load(Config.AlertsXml);
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Internal error occurred: " + e.Message);			
			}
		}

		public string GetFirstUserNode()
		{
			try
			{
				if (this.UsersCount < 1)
				{
					return "";
				}
						
				userIndex = 0;
				m_currUser = userNodes[0];
				// A User without a name attribute throws here; the catch returns "", the same as
				// for no users, but m_currUser has already moved to that node.
				return userNodes[0].Attributes["name"].Value;

			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, 
					"Error getting  first user node: " + e.Message);

				return "";
			}
		}

		public string GetNextUserNode()
		{
			try
			{ 
				// Example: with 3 users after GetFirstUserNode, calls return the names at 1 and 2,
				// then "" at 3. The index keeps rising, so every later call returns "" until
				// GetFirstUserNode resets it.
				if (++userIndex >= this.UsersCount)
				{
					return "";
				}

				m_currUser = userNodes[userIndex];
				return userNodes[userIndex].Attributes["name"].Value;

			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, 
					"Error getting the next user node: " + e.Message);
				return "";
			}
		}

		public int GoToUserNode(string username)
		{
			try
			{
				// Returns 1 and moves the user cursor to the first User with this name. Returns -1
				// when none matches, and the cursor stays where it was.
				XmlNode nod = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User[@name=\"" + username + "\"]");
				if (nod == null)
				{
					return -1;
				}

				m_currUser = nod;

				return 1;

			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error getting user {0}: " + e.Message, username);
				return -1;
			}
		}

		public int AddUser(string username)
		{
			try
			{
				// check for this user in the xml
				XmlNode nod = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User[@name=\"" + username + "\"]");
				// A duplicate name returns 0 without adding, distinct from 1 for added and -1 for
				// an exception.
				if (nod != null)
				{
					GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Warning, "User already exists!");
					return 0;
				}

				XmlElement el = m_xmlDoc.CreateElement("User");
				
				XmlAttribute attr = m_xmlDoc.CreateAttribute("name");
				attr.Value = username;

				el.Attributes.Append(attr);

				// A missing Users element makes SelectSingleNode return null and this line throw,
				// which the catch turns into -1.
				m_xmlDoc.SelectSingleNode("ESECConfiguration/Users").AppendChild(el);

				return 1;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error adding user {0}: " + e.Message, username);
				return -1;
			}			
		}

		public int RemoveUser(string username)
		{
			try
			{
				XmlNode nod = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User[@name=\"" + username + "\"]");
				if (nod == null)
				{					
					return -1;
				}

				nod.ParentNode.RemoveChild(nod);
				// Unlike the other edits, this writes the file at once, including any unsaved
				// changes made before it.
				m_xmlDoc.Save(Config.AlertsXml);

				return 1;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error removing user {0}: " + e.Message, username);
				return -1;
			}	
		}

		public string[] GetUserMessageIDs()
		{
			try
			{
				// Returns null both when no user is selected and when the user has no Message
				// children, never an empty array.
				if (m_currUser == null)
					return null;

				XmlNodeList nodes = m_currUser.SelectNodes("Message");

				if (nodes.Count == 0)
					return null;

				string[] messageIds = new string[nodes.Count];

				for (int i = 0; i < nodes.Count; i++)
				{
					// A single Message without internalId makes the whole call return null rather
					// than a partial array.
					if (nodes[i].Attributes["internalId"] != null)
						messageIds[i] = nodes[i].Attributes["internalId"].Value;
					else
					{
						GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Unable to find 'internalId' attribute for the current node!");
						return null;
					}
				}

				return messageIds;
			}   
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error retieving message Ids for the current user: " + e.Message);
				return null;
			}
		}

		public int AddMessage(string username, string messageId)
		{
			try
			{
				// find this user
				XmlNode nod = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User[@name=\"" + username + "\"]");
				// Return codes: 1 added, -1 unknown user, -2 id already queued for that user, -3
				// exception.
				if (nod == null)
				{
					return -1;
				}

				// check for this message id in the xml
				XmlNode m = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User[@name=\"" + username + 
					"\"]/Message[@internalId=\"" + messageId + "\"]");
				if (m != null)
					return -2;
				
				XmlElement el = m_xmlDoc.CreateElement("Message");
				XmlAttribute attr = m_xmlDoc.CreateAttribute("internalId");
				attr.Value = messageId;

				el.Attributes.Append(attr);

				nod.AppendChild(el);

				return 1;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error adding message to user: " + e.Message);
				return -3;
			}
		}

		public int RemoveMessage(string username, string messageId)
		{
			try
			{
				// find this user
				XmlNode nod = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User[@name=\"" + username + "\"]");
				if (nod == null)
				{
					return -1;
				}

				// find this message in the xml
				XmlNode m = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User[@name=\"" + username + 
					"\"]/Message[@internalId=\"" + messageId + "\"]");
				if (m == null)
					return -2;		// message id not found				

				// m was found under the same user path, so it is a child of nod and RemoveChild
				// can detach it.
				nod.RemoveChild(m);

				return 1;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error removing message from user: " + e.Message);
				return -3;
			}
		}

		public int GetFirstEventNode()
		{
			try
			{
				// Returns only 1 or -1; the selected event is read through GetEventProperty, not
				// returned here.
				if (this.EventsCount < 1)
				{
					return -1;
				}
						
				eventIndex = 0;
				m_currEvent = eventNodes[0];

				return 1;

			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Unable to get the first event: " + e.Message);
				return -1;
			}
		}

		public int GetNextEventNode()
		{
			try
			{ 
				// Same pattern as GetNextUserNode: past the end the index keeps rising and every
				// call returns -1 until GetFirstEventNode.
				if (++eventIndex >= this.EventsCount)
				{
					return -1;
				}

				m_currEvent = eventNodes[eventIndex];
				return 1;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Unable to get the next event: " + e.Message);
				return -1;
			}
		}

		public int GoToEventNode(string internalId)
		{
			try
			{
				XmlNode nod = m_xmlDoc.SelectSingleNode("ESECConfiguration/Events/Event[@internalId=\"" + internalId + "\"]");
                if (nod == null)
				{
					return -1;
				}

				m_currEvent = nod;

				return 1;

			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error selecting event node {0}: " + e.Message, internalId);
				return -1;
			}
		}

		public int AddEvent(string internalId)
		{
			try
			{
				// check for this event in the xml
				XmlNode nod = m_xmlDoc.SelectSingleNode("ESECConfiguration/Events/Event[@internalId=\"" + internalId + "\"]");
				// A duplicate internalId returns 0 with a warning. -1 covers exceptions, including
				// a missing Events element.
				if (nod != null)
				{
					GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Warning, "Event already exists!");
					return 0;
				}

				XmlElement el = m_xmlDoc.CreateElement("Event");
				
				XmlAttribute attr = m_xmlDoc.CreateAttribute("internalId");
				attr.Value = internalId;

				el.Attributes.Append(attr);

				m_xmlDoc.SelectSingleNode("ESECConfiguration/Events").AppendChild(el);

				return 1;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error adding new event: " + e.Message);
				return -1;
			}			
		}

		public string GetEventProperty(string attrName)
		{
			try
			{
				// With no event selected this returns "". A missing attribute or an exception
				// returns null, so callers must check for both.
				if (m_currEvent == null)
					return "";
				XmlAttribute attr = m_currEvent.Attributes[attrName];

				if (attr == null)
					return null;

				return attr.Value;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogError("Error getting event property: " + e.Message);
				return null;
			}			
		}

		public int SetEventProperty(string attrName, string attrValue)
		{
			try
			{
				if (m_currEvent == null)
					return -1;

				XmlAttribute attr = m_currEvent.Attributes[attrName];

				// Creates the attribute on first use, so this call both adds and updates.
				if (attr == null)
				{
					attr = m_xmlDoc.CreateAttribute(attrName);
					m_currEvent.Attributes.Append(attr);
				}

				attr.Value = attrValue;
				return 1;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error setting event property: " + e.Message);
				return -1;
			}	
		}

		public int RemoveEvent(string internalId)
		{
			try
			{
				XmlNode nod = m_xmlDoc.SelectSingleNode("ESECConfiguration/Events/Event[@internalId=\"" + internalId + "\"]");
				if (nod == null)
				{					
					return -1;
				}

				// m_currEvent is not cleared, so if it pointed at this event it still refers to
				// the detached node.
				nod.ParentNode.RemoveChild(nod);
				return 1;
			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error removing event {0}: " + e.Message, internalId);
				return -1;
			}	
		}

		public int Save()
		{
			try
			{
				// Returns 1 when the write succeeds and -1 when it fails; the in-memory edits are
				// kept either way.
				m_xmlDoc.Save(Config.AlertsXml);
				
				return 1;

			}
			catch (Exception e)
			{
				GfiLogging.GFILog.LogEntry(GfiLogging.GFILogType.Error, "Error saving xml: " + e.Message);
				return -1;
			}
		}
	}
}
