using System;
using System.IO;
using System.Xml;
using System.Globalization;
using GfiLogging;

namespace ESECCrmi.Settings
{
	/// <summary>
	/// Cursor (m_indexOfUserNodes) over the User nodes of Config.UsersXml. Get and set act on the
	/// user at the cursor.
	/// </summary>
	public class Users
	{
		private double m_lastRead;
		private XmlDocument m_xmlDoc;
		protected int m_indexOfUserNodes;
		protected XmlNodeList m_userNodeList;
		private CultureInfo cultinf;

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the Users class
		/// </summary>
		public Users()
		{
			try
			{
				m_xmlDoc = new XmlDocument();
				// No resolver, so external resources referenced by the document are not fetched
				// while loading.
				m_xmlDoc.XmlResolver = null;
				Load();
				cultinf = new CultureInfo("en-US");
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Internal error occurred: " + ex.Message);
			}
		}
		#endregion Constructors
		#region XmlNode methods
		/// <summary>
		///  Gets the amount of user xml nodes, to find out how many users there is.
		/// </summary>
		/// <returns>returns the amount of User nodes</returns>
		public int UserNodesCount()
		{
			try
			{
				// Re-queried on every call, so m_userNodeList reflects added or removed users.
				// Methods that index the list call this first.
				m_userNodeList = m_xmlDoc.SelectNodes("ESECConfiguration/Users/User");
				return m_userNodeList.Count;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error getting user nodes count: " + ex.Message);
				return 0;
			}
		}
		
		/// <summary>
		/// selects the first user in the list of users
		/// </summary>
		public bool MoveFirstUser()
		{
			try
			{
				if (UserNodesCount() < 1) {return false;}
				m_indexOfUserNodes = 0;
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Unable to select the first user: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// selects the next user in the list of users
		/// </summary>
		public bool MoveNextUser()
		{
			try
			{
				// The index grows past the end. Get and set then do nothing until MoveFirstUser or
				// MoveToUser.
				if (++m_indexOfUserNodes >= UserNodesCount()) {return false;}
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Unable to select the next user: " + ex.Message);
				return false;
			}
		}

		public bool MoveToUser(string user, bool userNameUsed)
		{
			try
			{
				string userStr;
				// A user without General or the looked-up attribute throws here. That is logged
				// and returns false.
				for (int i = 0; i < UserNodesCount(); i++)
				{
					if (userNameUsed)
					{
						userStr = m_userNodeList[i].SelectSingleNode("General").Attributes["name"].Value;
					}
					else
					{
						userStr = m_userNodeList[i].SelectSingleNode("General").Attributes["id"].Value;
					}
					if (userStr == user)
					{
						m_indexOfUserNodes = i;
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Unable to move to the user with {0} {1}: " + ex.Message, userNameUsed ? "name" : "id", user);
				return false;
			}
		}

		/// <summary>
		/// sets the user property
		/// </summary>
		/// <param name="sectionName">the section node</param>
		/// <param name="propertyName">the attribute name</param>
		/// <param name="propertyValue">the attribute value</param>
		public void SetUserProperty(string sectionName, string propertyName, string propertyValue)
		{
			try
			{
				// A cursor past the last user makes this a no-op.
				if (m_indexOfUserNodes >= UserNodesCount() ) {return;}
				//make sure the node exists
				if (m_userNodeList[m_indexOfUserNodes].SelectSingleNode(sectionName) == null)
				{
					XmlElement xmlEle = m_xmlDoc.CreateElement(sectionName);
					m_userNodeList[m_indexOfUserNodes].AppendChild(xmlEle);
				}
				//differentiate between sections without attributes like e.g. <TimeSettings>13:00</TimeSettings>
				//and those with attributes, like <LoginSettings Enabled="Yes">
				if (propertyName == null)
				{
					m_userNodeList[m_indexOfUserNodes].SelectSingleNode(sectionName).InnerText = propertyValue;
				}
				else
				{
					XmlAttribute ptyAttr = m_userNodeList[m_indexOfUserNodes].SelectSingleNode(sectionName).Attributes[propertyName];
					if (ptyAttr == null)
					{
						ptyAttr = m_xmlDoc.CreateAttribute(propertyName);
						m_userNodeList[m_indexOfUserNodes].SelectSingleNode(sectionName).Attributes.Append(ptyAttr);
					}
					ptyAttr.Value = propertyValue;
					// nameString keeps a lower-case copy of the name. UserExists matches it
					// against the lower-cased input, so name lookups there ignore case.
					if (sectionName == "General" && propertyName == "name")
					{
						//populate the nameString so we can use xpaths with this
						ptyAttr = m_userNodeList[m_indexOfUserNodes].SelectSingleNode(sectionName).Attributes["nameString"];
						if (ptyAttr == null)
						{
							ptyAttr = m_xmlDoc.CreateAttribute("nameString");
							m_userNodeList[m_indexOfUserNodes].SelectSingleNode(sectionName).Attributes.Append(ptyAttr);
						}
						ptyAttr.Value = propertyValue.ToLower();
					}
				}
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error setting user property: " + ex.Message);
			}
		}

		/// <summary>
		/// Gets the value of a propertys attribute, like getting the 'enabled' atrtribute of the logon settings is obtained with
		/// these arguments 'LoginSettings', 'Enabled'
		/// </summary>
		/// <param name="sectionName">the setting name</param>
		/// <param name="propertyName">the attribute name</param>
		/// <returns>the value of the attribute if found, else an empty string</returns>
		public string GetUserProperty(string sectionName, string propertyName) 
		{
			try
			{
				if (m_indexOfUserNodes >= UserNodesCount()) {return "";}
				if (m_userNodeList[m_indexOfUserNodes] == null) {return "";}
				if (m_userNodeList[m_indexOfUserNodes].SelectSingleNode(sectionName) == null) {return "";}
				XmlNode tempNode;
				// A null propertyName reads the section's text instead of an attribute.
				if (propertyName == null)
				{
					tempNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode(sectionName);
				}
				else
				{
					tempNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode(sectionName).Attributes[propertyName];
				}
				if (tempNode == null) {return "";}
				return tempNode.InnerText;
				
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error getting property from user: " + ex.Message);
				return "";
			}
		}

		/// <summary>
		/// Builds an xpath string literal for the value, so quotes in it cannot alter the query
		/// </summary>
		/// <param name="value">the value to quote</param>
		/// <returns>the quoted value</returns>
		private static string XPathLiteral(string value)
		{
			// Quote characters choose the form. abc becomes "abc" and a"b becomes 'a"b'. a"b'c,
			// which holds both, becomes concat("a", '"', "b'c").
			if (value == null) {value = "";}
			if (value.IndexOf('"') < 0) {return "\"" + value + "\"";}
			if (value.IndexOf('\'') < 0) {return "'" + value + "'";}
			return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
		}
		
		/// <summary>
		/// Checks wheter a user exists
		/// </summary>
		/// <param name="user">the name or the id of the user</param>
		/// <param name="userNameUsed">if userNameUsed is false the id is used</param>
		/// <returns>the id for the user is exists, otherwise empty string</returns>
		public string UserExists(string user, bool userNameUsed)
		{
			try
			{
				XmlNode foundNode;
				if (userNameUsed)
				{
					// Users whose General node lacks nameString are not found by name here.
					foundNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User/General[@nameString=" + XPathLiteral(user.ToLower()) + "]");                  
				}
				else
				{
					foundNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User/General[@id=" + XPathLiteral(user) + "]");
				}
				if (foundNode != null)
				{
					return foundNode.Attributes["id"].Value;
				}
				return "";
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error determining whether user exists: " + ex.Message);
				return "";
			}
		}
		
		/// <summary>
		/// Adds a new user
		/// </summary>
		/// <param name="userName">the name of the user</param>
		/// <returns>true if success, else false</returns>
		public bool AddNewUser(string userName)
		{
			try
			{
				Utils clsUtil = new Utils();
				XmlElement newUserEle = m_xmlDoc.CreateElement("User");
				XmlElement newGenEle = m_xmlDoc.CreateElement("General");
				XmlAttribute userAtt = m_xmlDoc.CreateAttribute("name");
				userAtt.Value = userName;
				newGenEle.Attributes.Append(userAtt);
				userAtt = m_xmlDoc.CreateAttribute("id");
				userAtt.Value = clsUtil.GenerateGUID();
				newGenEle.Attributes.Append(userAtt);
				userAtt = m_xmlDoc.CreateAttribute("nameString");
				userAtt.Value = userName.ToLower();
				newGenEle.Attributes.Append(userAtt);
				newUserEle.AppendChild(newGenEle);
				XmlNode xmlNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users");
				xmlNode.AppendChild(newUserEle);
				// The new node was appended last under Users, so it is the last User and the
				// cursor points to it.
				m_indexOfUserNodes = UserNodesCount() - 1;
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error adding new user {0}: " + ex.Message, userName);
				return false;
			}
		}
		
		/// <summary>
		/// Remove a user
		/// </summary>
		/// <param name="user">the name or the id of the user</param>
		/// <param name="userNameUsed">if false the id is used</param>
		/// <returns>true if successfull, else false</returns>
		public bool RemoveUser(string user, bool userNameUsed)
		{
			try
			{
				XmlNode foundNode;
				if (userNameUsed)
				{
					// This matches the exact-case name attribute, unlike UserExists, which uses
					// nameString.
					foundNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User/General[@name=" + XPathLiteral(user) + "]");                  
				}
				else
				{
					foundNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Users/User/General[@id=" + XPathLiteral(user) + "]");
				}
				if (foundNode == null)
				{
					return false;
				}
				// Removes the whole User element, the parent of General, from Users.
				foundNode.ParentNode.ParentNode.RemoveChild(foundNode.ParentNode);
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error removing user {0}: " + ex.Message, user);
				return false;
			}
		}
		#endregion XmlNode methods
		#region File save methods
		/// <summary>
		/// Refreshes the Xml from the file, if it has been modified
		/// </summary>
		public void Reload()
		{
			try
			{
				FileInfo fileInfo = new FileInfo(Config.UsersXml);
				// Loads only when the file is newer than the last successful load.
				if (m_lastRead < fileInfo.LastWriteTime.ToOADate())
				{
					Load();
				}
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error refreshing Xml: " + ex.Message);
			}
		}

		/// <summary>
		/// loads the xml
		/// </summary>
		private void Load()
		{
			try
			{
				// On failure the previous document and m_lastRead are kept, so the next Reload
				// tries again.
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(Config.UsersXml);
				m_xmlDoc = doc;
				m_lastRead = DateTime.Now.ToOADate();
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error loading xml file: " + ex.Message);
			}
		}

		/// <summary>
		/// Attempts to save the xml
		/// </summary>
		/// <returns>true if succesfull, else false</returns>
		public bool Save()
		{
			try
			{
				// Written in place, without a temporary file.
				m_xmlDoc.Save(Config.UsersXml);
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error saving xml: " + ex.Message);
				return false;
			}
		}
		#endregion File save methods
	}
}
