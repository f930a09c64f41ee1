using System;
using System.Xml;
using GfiLogging;
using ESECCrmi.DeviceData;
using System.IO; 
using System.Collections.Generic;

namespace ESECCrmi
{	
	#region Policy settings class
	
	/// <summary>
	/// Provides services for adding / modifying / getting settings for policies
	/// </summary>
	public class PolicySettings 
	{
		private XmlDocument m_xmlDoc;						// xml document object
		private string m_policyFile;						// the file that contains the policy xml
		private string m_policyGuid;						// the policy guid
		private double m_lastRead;							// when was the xml policy last read (OLE automation date)
		private XmlNode m_currNode;							// currently selected node

		// subnodes enumerator
		protected int m_nIndexOfSubNode;
		protected XmlNodeList nodes;		

		// user node details
		protected int m_indexOfUserNodes;
		protected XmlNodeList m_userNodeList;

		// device category nodes details
		protected int m_indexOfUserDeviceCategoryNodes;
		protected XmlNodeList m_UserDeviceCategoryNodeList;

		// port details
		protected int m_indexOfUserPortNodes;
		protected XmlNodeList m_UserPortNodeList;


		// user device nodes details
		protected int m_indexOfUserDeviceNodes;
		private List<PolicySettingsDeviceEntry> m_devicesList = new List<PolicySettingsDeviceEntry>();
		private bool deviceListModified;
		private string lastDeviceUser;

		// declare protected variables.
		protected bool m_refreshXml;

		private System.Globalization.CultureInfo cultinf;

		/// <summary>
		/// Opens policy file for the specified policy guid.
		/// If the file doesn't exist, a new xml document will be automatically created.
		/// </summary>
		/// <param name="policyGuid"></param>
		public PolicySettings(string policyGuid)
		{
			// Any exception, including a failed load, is only logged. The object is still
			// returned, and later calls fail through their own catches.
			try
			{
                // The policy GUID is required for all other operations on the class.
                if (policyGuid == null) { return; }
				
				// build the xml file path
				string tempGuid = policyGuid.Replace("-", "");
				// The path is the folder plus the GUID with its dashes removed, so "a-b-c" maps to
				// "abc.xml". Both constructor and CopyPolicySettings build paths this way.
				m_policyFile = Config.PoliciesFolder + tempGuid + ".xml";
				m_policyGuid = policyGuid;

				// create the xml object
				m_xmlDoc = new XmlDocument();
				// With no resolver, external DTDs and entities referenced by the policy file are
				// not fetched during Load.
				m_xmlDoc.XmlResolver = null;

				// Assigned but not read anywhere in this class.
				cultinf = new System.Globalization.CultureInfo( "en-US" );

				// load the xml
				LoadXml();
				// Marks the device cache stale, so the first device query builds the list from the
				// loaded document.
				deviceListModified = true;
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error in constructor: " + ex.Message);
			}
		}
		
		#region Subnodes code
		public int ChildSubNodesCount(string NodePath) 
		{
			// Returns the count of a policy node's child 
			// nodes specified by the string NodePath
			
			try
			{
				// Caches the node list and overwrites the subnode cursor state. RemoveSubNode and
				// the subnode property accessors work on this last result, so calling this with
				// another path changes what they act on. It throws, and returns 0, before
				// SelectNode has set a current node.
				nodes = m_currNode.SelectNodes(NodePath);
				return nodes.Count;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to determine sub nodes count: " + ex.Message);
				return 0;
			}
		}
		#endregion

		#region Users node code
		public int UserNodesCount()
		{
			// Returns users node count

			try
			{
				m_userNodeList = m_xmlDoc.SelectNodes("ESECConfiguration/Policy/Users/User");
				return m_userNodeList.Count;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to determine user nodes count: " + ex.Message);
				return 0;
			}
		}
		#endregion

		#region Users device category node code
		public int UserDeviceCategoriesNodesCount()
		{
			// Returns user device category node count
			
			try
			{
				// Refreshes the category list for the user at the current index. This must run
				// before the category property accessors, which read the list it stores.
				m_UserDeviceCategoryNodeList = m_userNodeList[m_indexOfUserNodes].SelectNodes("DeviceCategories/Category");
				return m_UserDeviceCategoryNodeList.Count;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to determine device category nodes count for the current user: " + ex.Message);
				return 0;
			}
		}


		#endregion

		#region Users port node code
		public int UserPortNodesCount()
		{
			// Returns the port node count for the current user

			try
			{
				// Refreshes the port list for the current user. The port property accessors rely
				// on this call to keep their list current.
				m_UserPortNodeList = m_userNodeList[m_indexOfUserNodes].SelectNodes("Ports/Port");
				return m_UserPortNodeList.Count;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to determine port nodes count for the current user: " + ex.Message);
				return 0;
			}
		}
		#endregion

		#region Users node device nodes code
		public int UserDeviceNodesCount()
		{
			// Returns the device node count for the current user

			try
			{
				// An index past the end of the list makes the indexer return null, so this yields
				// -1 rather than a count.
				if(m_userNodeList[m_indexOfUserNodes] == null)
					return -1;

				// update device list only if needed
				if(deviceListModified == true || lastDeviceUser != m_userNodeList[m_indexOfUserNodes].Attributes["name"].Value)
					UpdateDeviceList();

				return m_devicesList.Count;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to determine device nodes count for the current user: " + ex.Message);
				return -1;
			}
		}
		#endregion


		#region Policy node code
		/// <summary>
		/// Selects a node in the xml file that is below the policy node
		/// </summary>
		/// <param name="path">relative xml node path to the policy node</param>
		/// <returns>success/failure</returns>
		public bool SelectNode(string path)
		{
			try
			{
				// make path value
				string value;
				// An empty path selects the Policy element itself. Anything else is taken relative
				// to it.
				if(path == "")
					value = "ESECConfiguration/Policy";
				else
					value = "ESECConfiguration/Policy/" + path;

				XmlNode node = m_xmlDoc.SelectSingleNode(value);

				// A failed lookup leaves the previously selected node current.
				if(node == null)
					return false;

				m_currNode = node;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error while selecting node {0} in xml: " + ex.Message, path);
				return false;
			}
		}
		
		/// <summary>
		/// Gets a specific property of the selected node
		/// </summary>
		/// <param name="propertyName">the property name of the node</param>
		/// <returns>property value, null if not available</returns>
		public string GetNodeProperty(string propertyName)
		{
			// Returns the property of the node at the current path

			try
			{
				if(m_currNode == null)
					return null;

				// if the property is normal
				if(m_currNode.Attributes[propertyName] != null)
					return m_currNode.Attributes[propertyName].Value;
				else
					return null;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error getting node property: " + ex.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Sets the "property" of the node to the string "value"
		/// </summary>
		/// <param name="propertyName">the property name</param>
		/// <param name="propertyValue">the property value</param>
		public bool SetNodeProperty(string propertyName, string propertyValue)
		{
			// set a property of a particular node
			
			try
			{
				if(m_currNode == null)
					return false;

				// An existing attribute is overwritten. Otherwise it is created, so this call
				// never leaves the attribute missing once it succeeds.
				if(m_currNode.Attributes[propertyName] != null)
					m_currNode.Attributes[propertyName].Value = propertyValue;
				else
				{
					// if it doesn't exist, add it
					XmlNode objNode = m_xmlDoc.CreateAttribute(propertyName);
					objNode.Value = propertyValue;
					m_currNode.Attributes.Append((XmlAttribute)objNode);
				}

				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error setting node property: " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Adds a new subnode to the currently selected node
		/// </summary>
		/// <param name="parentNode">the xml path to the parent node to be added to</param>
		/// <param name="subNodeName">the name of the node to add</param>
		/// <returns>success/failure</returns>
		public bool AddSubNode(string parentNode, string subNodeName)
		{
			// Allows you to add a new element to a specified tag
			
			try
			{
				if(subNodeName != null)
				{
					// check if the parent node exists
					if(m_xmlDoc.SelectSingleNode("ESECConfiguration/Policy/" + parentNode) == null)
						return false;

					// The parent is looked up again for the append because the earlier lookup was
					// only an existence check.
					XmlNode objNode = m_xmlDoc.CreateElement(subNodeName);
					XmlNode objTemp = m_xmlDoc.SelectSingleNode("ESECConfiguration/Policy/" + parentNode);
					objTemp.AppendChild(objNode);
					// The cached list is taken under the parent that received the new node, which
					// is the last child matched by that name.
					nodes = objTemp.SelectNodes(subNodeName);
					m_nIndexOfSubNode = nodes.Count - 1;
					return true;
				}
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error adding subnode to the current node: " + ex.Message);
			}
			return false;
		}
		
		/// <summary>
		/// Removes the currently selected node
		/// </summary>
		/// <returns>success/failure</returns>
		public bool RemoveSubNode()
		{
			// Allows you to remove an existing subnode

			try
			{
				// Removes the node at the cursor in the last cached list. The list is not
				// refreshed, so the cursor must be repositioned before further use.
				if(nodes[m_nIndexOfSubNode] != null)
				{
					XmlNode oNode = nodes[m_nIndexOfSubNode];
					oNode.ParentNode.RemoveChild(oNode);
					return true;
				}
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to remove subnode from the current node: " + ex.Message);
			}
			return false;
		}
		
		/// <summary>
		/// Moves to the first subnode of the current node
		/// </summary>
		/// <param name="parentPath">the xml path to the parent node</param>
		/// <returns>success/failure</returns>
		public bool MoveFirstSubNode(string parentPath)
		{
			// Resets the iterator to the first direct child node of the existing node
			
			try
			{
				// Also refreshes the cached node list that the subnode accessors read.
				if(ChildSubNodesCount(parentPath) < 1)
					return false;
				
				m_nIndexOfSubNode = 0;
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error moving to first subnode of the current node: " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Moves to the next subnode of the current node
		/// </summary>
		/// <param name="parentPath">the xml path to the parent node</param>
		/// <returns>success/failure</returns>
		public bool MoveNextSubNode(string parentPath)
		{
			// Moves the iterator to the next direct child node relative to the currently selected node.

			try
			{
				// The cursor is advanced even when this returns false, so it ends one past the
				// last node.
				if((++m_nIndexOfSubNode) >= ChildSubNodesCount(parentPath))
					return false;
				else
					return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error moving to the next subnode of the current node: " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Gets specific property of the current subnode
		/// </summary>
		/// <param name="name">the property name, null if to return the node value</param>
		/// <returns>property value</returns>
		public string GetSubNodeProperty(string name)
		{
			// Returns the value of an attribute of the current subnode

			try
			{
				XmlNode xmlNode;
				// A null name reads the text of the node itself rather than an attribute.
				if(name == null)
					xmlNode = nodes[m_nIndexOfSubNode];
				else
				{
					if(nodes[m_nIndexOfSubNode] == null)
						return "";
					xmlNode = nodes[m_nIndexOfSubNode].Attributes[name];
				}

				if(xmlNode == null)
					return "";
				
				return xmlNode.InnerText;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error getting the subnode's property: " + ex.Message);
				return "";
			}
		}

		/// <summary>
		/// Determine if the currently selected subnode has a proeprty set
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool HasSubnodeProperty(string name)
		{
			try
			{
				// check if the subnode has the property or not
				if(nodes[m_nIndexOfSubNode].Attributes[name] == null)
					return false;
				else
					return true;
			}
			catch(Exception)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Changes the property value of the currently selected subnode
		/// </summary>
		/// <param name="name">the property name, null if value is to be changed</param>
		/// <param name="strValue">the new property value</param>
		public void SetSubNodeProperty(string name, string strValue)
		{
			// Allows us to set an attribute of the current subnode

			try
			{
				if(nodes[m_nIndexOfSubNode] == null)
					return;
				
				if(name == null)
					nodes[m_nIndexOfSubNode].InnerText = strValue;
				else
				{
					// A missing attribute is created before assignment, so the value is always
					// written when the node exists.
					XmlAttribute objAttr = nodes[m_nIndexOfSubNode].Attributes[name];
					if(objAttr == null)
					{
						objAttr = m_xmlDoc.CreateAttribute(name);
						nodes[m_nIndexOfSubNode].Attributes.Append(objAttr);
					}
					objAttr.Value = strValue;
				}
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error setting the subnode's property: " + ex.Message);
			}
		}
		#endregion

		#region Users code
		/// <summary>
		/// Moves to first user on the users list (use MoveNextUser() to scan other users)
		/// </summary>
		/// <returns>success/failure</returns>
		public bool MoveFirstUser()
		{
			// Resets the node user iterator to the first existing user
			
			try
			{
				if(UserNodesCount() < 1)
					return false;
				
				m_indexOfUserNodes = 0;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to move to the first user: " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Moves to the next user on the users list
		/// </summary>
		/// <returns>success/failure</returns>
		public bool MoveNextUser()
		{
			try
			{
				// The index is advanced even past the end. Later user accessors then find no node
				// and fail through their catches.
				if((++m_indexOfUserNodes) >= UserNodesCount())
					return false;
				else
					return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to move to the next user: " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Moves to a specified user with the given index
		/// </summary>
		/// <param name="userIndex">the index of the user</param>
		/// <returns>success/failure</returns>
		public bool MoveToUser(int userIndex)
		{
			try
			{
				// Negative indexes are not rejected here. They are stored, and later user lookups
				// fail through their catches.
				if(userIndex >= UserNodesCount())
					return false;
				
				m_indexOfUserNodes = userIndex;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to move to the user with index {0}: " + ex.Message, userIndex.ToString());
				return false;
			}
		}
		
		/// <summary>
		/// Gets the index of a user with a specific user name
		/// </summary>
		/// <param name="userName">the user name</param>
		/// <returns>the index of the user, -1 if not found, -2 on error</returns>
		public int GetUserIndex(string userName)
		{
			// Looks up the position of the user with the given name in the "Users" node
			
			try
			{
				// This refreshes m_userNodeList, which the loop below then walks.
				if(UserNodesCount() < 1)
					return -1;

				// check all users until one with the specified username is found
				int currentNode = 0;
				foreach(XmlNode xmlNode in m_userNodeList)
				{
					// A User element without a name attribute throws, and the method returns -2.
					if(xmlNode.Attributes["name"].Value == userName)
						return currentNode;

					currentNode++;
				}

				// if it comes here, then no user was found
				return -1;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to determine index for user {0}: " + ex.Message, userName);
				return -2;
			}
		}
		
		/// <summary>
		/// Gets a specific property of the current user
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public string GetUserProperty(string propertyName)
		{
			// Gets a property of the current user

			try
			{
				// A missing attribute or an invalid user index throws, and the method returns "".
				return m_userNodeList[m_indexOfUserNodes].Attributes[propertyName].Value;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to get user property {0} for the current user: " + ex.Message, propertyName);
				return "";	
			}
		}
		
		/// <summary>
		/// Determines whether the current user has a specified user property set
		/// </summary>
		/// <param name="propertyName">the user property name to check</param>
		/// <returns>true if the user has the property, false otherwise</returns>
		public bool HasUserProperty(string propertyName)
		{
			try
			{
				if(m_userNodeList[m_indexOfUserNodes].Attributes[propertyName] == null)
					return false;
				else
					return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Sets the new value of the current user property
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="propertyValue"></param>
		public void SetUserProperty(string propertyName, string propertyValue)
		{
			// Changes the value of a user property of the currently selected user,
			// if the property doesn't exist it will be inserted automatically.

			try
			{
				// The attribute is created if absent, so a successful call always leaves it set.
				if(m_userNodeList[m_indexOfUserNodes].Attributes[propertyName] == null)
				{
					// property doesn't exist, insert
					XmlAttribute userAttribute = m_xmlDoc.CreateAttribute(propertyName);
					userAttribute.Value = propertyValue;
					m_userNodeList[m_indexOfUserNodes].Attributes.Append(userAttribute);
				}
                else
					m_userNodeList[m_indexOfUserNodes].Attributes[propertyName].Value = propertyValue;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to get user property {0} for the current user: " + ex.Message, propertyName);
			}
		}
		
		/// <summary>
		/// Adds a new user to the xml
		/// </summary>
		/// <param name="userName">the user name of the new user</param>
		/// <returns></returns>
		public bool AddNewUser(string userName)
		{
			// Allows you to add a new user to the users list

			try
			{
				// check whether the user already exists
				XmlNode xmlNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Policy/Users/User[@name=\"" + userName + "\"]");
				// User names are unique. Adding an existing name returns false and changes
				// nothing.
				if(xmlNode != null)
					return false;

				// create new user
				XmlNode objNode = m_xmlDoc.CreateElement("User");
		
				// set username attribute
				XmlAttribute oAttr = m_xmlDoc.CreateAttribute("name");
				oAttr.Value = userName;
				objNode.Attributes.Append(oAttr);

				// add user tag to the xml
				XmlNode objTemp = m_xmlDoc.SelectSingleNode("ESECConfiguration/Policy/Users");
				// Throws if the Users element is missing, and the method returns false.
				objTemp.AppendChild(objNode);
				// Points the user cursor at the new user, which is last in document order after
				// the append.
				m_indexOfUserNodes = UserNodesCount() - 1;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error while adding new user {0}: " + ex.Message, userName);
				return false;
			}
		}
		
		/// <summary>
		/// Removes the specified user from the xml
		/// </summary>
		/// <param name="userName">the user name to remove</param>
		/// <returns>success/failure</returns>
		public bool RemoveUser(string userName)
		{
			// Allows you to remove an existing user
			
			try
			{
				// check if the node exists
				XmlNode xmlNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Policy/Users/User[@name=\"" + userName + "\"]");
				// Removal does not adjust the user cursor or the cached list. Call MoveFirstUser
				// or MoveToUser before further user operations.
				if(xmlNode == null)
					return false;
				else
					xmlNode.ParentNode.RemoveChild(xmlNode);
				
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to remove user {0}: " + ex.Message, userName);
				return false;
			}
		}

		/// <summary>
		/// Moves to the first device category of the current user
		/// </summary>
		/// <returns>success/failure</returns>
		public bool MoveFirstUserDeviceCategory()
		{
			// Resets the device category node iterator to the first category of the current user
			
			try
			{
				if(UserDeviceCategoriesNodesCount() < 1)
					return false;
				
				m_indexOfUserDeviceCategoryNodes = 0;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to move to the first device category of the current user: " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Moves to the next device category
		/// </summary>
		/// <returns>success/failure</returns>
		public bool MoveNextUserDeviceCategory()
		{
			try
			{
				// The index is advanced even when this returns false.
				if((++m_indexOfUserDeviceCategoryNodes) >= UserDeviceCategoriesNodesCount())
					return false;
				else
					return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error moving to the next device category of the current user: " + ex.Message);
				return false;
			}
		}
		

		/// <summary>
		/// Moves to specific device category by index
		/// </summary>
		/// <param name="deviceCategoryIndex">the device category index</param>
		/// <returns></returns>
		public bool MoveToUserDeviceCategory(int deviceCategoryIndex)
		{
			try
			{
				if(deviceCategoryIndex >= UserDeviceCategoriesNodesCount())
					return false;
				
				m_indexOfUserDeviceCategoryNodes = deviceCategoryIndex;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error moving to the  device category with index {0} of the current user: " + ex.Message, deviceCategoryIndex.ToString());
				return false;
			}
		}
		
		/// <summary>
		/// Sets new device category value for the current device type
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="propertyValue"></param>
		public void SetUserDeviceCategoryProperty(string propertyName, string propertyValue)
		{
			// Sets a property (or the value, if no name is given) of the current "Category" node

			try
			{
				// This bounds check also refreshes the category list before it is indexed.
				if(m_indexOfUserDeviceCategoryNodes >= UserDeviceCategoriesNodesCount())
					return;

				if(m_UserDeviceCategoryNodeList[m_indexOfUserDeviceCategoryNodes] == null)
					return;

				if(propertyName == null)
					m_UserDeviceCategoryNodeList[m_indexOfUserDeviceCategoryNodes].InnerText = propertyValue;
				else
				{
					// set or add the value of the parameter passed
					XmlAttribute xmlAttr = m_UserDeviceCategoryNodeList[m_indexOfUserDeviceCategoryNodes].Attributes[propertyName];
					if(xmlAttr == null)
					{
						xmlAttr = m_xmlDoc.CreateAttribute(propertyName);
						
						m_UserDeviceCategoryNodeList[m_indexOfUserDeviceCategoryNodes].Attributes.Append(xmlAttr);
					}
					xmlAttr.Value = propertyValue;
				}
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error while setting device category property of the current user: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Gets a specified property of the device category node
		/// </summary>
		/// <param name="propertyName">the property string to get</param>
		/// <returns>the property value</returns>
		public string GetUserDeviceCategoryProperty(string propertyName)
		{
			// Returns the value of a given attribute for the current "Category" node 

			try
			{
				if(m_indexOfUserDeviceCategoryNodes >= UserDeviceCategoriesNodesCount())
					return "";

				if(m_UserDeviceCategoryNodeList[m_indexOfUserDeviceCategoryNodes] == null)
					return "";
				
				XmlNode xmlNode;
				if(propertyName == null)
					xmlNode = m_UserDeviceCategoryNodeList[m_indexOfUserDeviceCategoryNodes];
				else
					xmlNode = m_UserDeviceCategoryNodeList[m_indexOfUserDeviceCategoryNodes].Attributes[propertyName];

				// check if the value is null
				if(xmlNode == null)
					return "";

				// return value specified by the node
				return xmlNode.InnerText;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error getting device category property of the current user: " + ex.Message);
				return "";
			}
		}


		/// <summary>
		/// Adds a new device category for the current user
		/// </summary>
		/// <param name="categoryId">the new device category</param>
		/// <returns>success/failure</returns>
		public bool AddNewUserDeviceCategory(string categoryId)
		{
			// Adds a new device category of specified type for the current user

			try
			{
				if(m_userNodeList[m_indexOfUserNodes] == null)
					return false;
				
				XmlNode xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("DeviceCategories/Category[@id=\"" + categoryId + "\"]");
				// Category ids are unique per user. A duplicate id returns false.
				if(xmlNode != null)
					return false;

				// check if the "DeviceCategories" node exists
				xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("DeviceCategories");
				if(xmlNode == null)
				{
					// does not exist, create it
					XmlElement deviceCategoriesNode = m_xmlDoc.CreateElement("DeviceCategories");
					// The container is created on first use, so a new user gains it with the first
					// category.
					m_userNodeList[m_indexOfUserNodes].AppendChild(deviceCategoriesNode);
				}

				// create new device category
				XmlElement objNode = m_xmlDoc.CreateElement("Category");
		
				// set the id attribute
				XmlAttribute oAttr = m_xmlDoc.CreateAttribute("id");
				oAttr.Value = categoryId;
				objNode.Attributes.Append(oAttr);

				// add device category tag to the xml

				m_userNodeList[m_indexOfUserNodes].SelectSingleNode("DeviceCategories").AppendChild(objNode);
				// Points the category cursor at the category just appended, which is last.
				m_indexOfUserDeviceCategoryNodes = UserDeviceCategoriesNodesCount() - 1;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to add new device category {0} for the current user : " + ex.Message, categoryId);
				return false;
			}
		}
		
		/// <summary>
		/// Removes the specified device category for the current user
		/// </summary>
		/// <param name="categoryId">the device category to remove</param>
		/// <returns>success/failure</returns>
		public bool RemoveUserDeviceCategory(string categoryId)
		{
			// Removes the device category for the current user

			try
			{
				// check if the current user node exists
				if(m_userNodeList[m_indexOfUserNodes] == null)
					return false;

				// check if the node exists
				XmlNode xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("DeviceCategories/Category[@id=\"" + categoryId + "\"]");
				if(xmlNode == null)
					return false;
				else
					xmlNode.ParentNode.RemoveChild(xmlNode);
				
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Unable to remove device category {0} of the current user: " + ex.Message, categoryId);
				return false;
			}
		}
		#endregion

		#region Users port code
		/// <summary>
		/// Moves to first the port of the current user
		/// </summary>
		/// <returns>success/failure</returns>
		public bool MoveFirstUserPort()
		{
			// Allows you to move to the first port node of the current user
			
			try
			{
				if(UserPortNodesCount() < 1)
					return false;
				
				m_indexOfUserPortNodes = 0;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error moving to first port node of the current user: " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Moves to the next port node
		/// </summary>
		/// <returns>success/failure</returns>
		public bool MoveNextUserPort()
		{
			try
			{
				// The index is advanced even when this returns false.
				if((++m_indexOfUserPortNodes) >= UserPortNodesCount())
					return false;
				else
					return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error moving to the next port node of the current user: " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Moves to a specified port node
		/// </summary>
		/// <param name="portIndex">the port index</param>
		/// <returns></returns>
		public bool MoveToUserPort(int portIndex)
		{
			try
			{
				if(portIndex >= UserPortNodesCount())
					return false;
				
				m_indexOfUserPortNodes = portIndex;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error moving to the port {0} of the current user: " + ex.Message, portIndex.ToString());
				return false;
			}
		}
		
		/// <summary>
		/// Changes the value for a given property of the currently selected port node of the current user  
		/// (the currently selected port node is set by a call to MoveToUserPort)
		/// </summary>
		/// <param name="propertyName">the property name</param>
		/// <param name="propertyValue">the new property value</param>
		public void SetUserPortProperty(string propertyName, string propertyValue)
		{
			// Sets a property (or the value, if no name is given) of the current "Port" node

			try
			{
				// This bounds check also refreshes the port list before it is indexed.
				if(m_indexOfUserPortNodes >= UserPortNodesCount())
					return;

				if(m_UserPortNodeList[m_indexOfUserPortNodes] == null)
					return;

				if(propertyName == null)
					m_UserPortNodeList[m_indexOfUserPortNodes].InnerText = propertyValue;
				else
				{
					// set or add the value of the parameter passed
					XmlAttribute xmlAttr = m_UserPortNodeList[m_indexOfUserPortNodes].Attributes[propertyName];
					if(xmlAttr == null)
					{
						xmlAttr = m_xmlDoc.CreateAttribute(propertyName);
						
						m_UserPortNodeList[m_indexOfUserPortNodes].Attributes.Append(xmlAttr);
					}
					xmlAttr.Value = propertyValue;
				}
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error setting port property of the current user: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Gets a property from the currently selected port node of the current user
		/// </summary>
		/// <param name="propertyName">the property name or null to return the node value</param>
		/// <returns>value</returns>
		public string GetUserPortProperty(string propertyName)
		{
			// Returns the value of a given attribute for the current "Port" node 
			
			try
			{
				if(m_indexOfUserPortNodes >= UserPortNodesCount())
					return "";

				if(m_UserPortNodeList[m_indexOfUserPortNodes] == null)
					return "";
				
				XmlNode xmlNode;
				if(propertyName == null)
					xmlNode = m_UserPortNodeList[m_indexOfUserPortNodes];
				else
					xmlNode = m_UserPortNodeList[m_indexOfUserPortNodes].Attributes[propertyName];

				// check if the value is null
				if(xmlNode == null)
					return "";

				// return value specified by the node
				return xmlNode.InnerText;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error getting port property of the current user: " + ex.Message);
				return "";
			}
		}
		
		/// <summary>
		/// Adds a new port node for the current user
		/// </summary>
		/// <param name="portId">the new port id</param>
		/// <returns>success/failure</returns>
		public bool AddNewUserPort(string portId)
		{
			// Adds a new port to the current user

			try
			{
				// check if the current user node exists
				if(m_userNodeList[m_indexOfUserNodes] == null)
					return false;
				
				// check if the port exists
				XmlNode xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Ports/Port[@id=\"" + portId + "\"]");
				// Port ids are unique per user. A duplicate id returns false.
				if(xmlNode != null)
					return false;

				// check if the "Ports" node exists
				xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Ports");
				if(xmlNode == null)
				{
					// does not exist, create it
					XmlElement portsNode = m_xmlDoc.CreateElement("Ports");
					m_userNodeList[m_indexOfUserNodes].AppendChild(portsNode);
				}

				// create new port
				XmlElement objNode = m_xmlDoc.CreateElement("Port");

				// set the id attribute
				XmlAttribute oAttr = m_xmlDoc.CreateAttribute("id");
				oAttr.Value = portId;
				objNode.Attributes.Append(oAttr);

				// add port tag to the xml
				m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Ports").AppendChild(objNode);
				// Points the port cursor at the port just appended, which is last.
				m_indexOfUserPortNodes = UserPortNodesCount() - 1;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error adding new port {0} to the current user: " + ex.Message, portId);
				return false;
			}
		}

		/// <summary>
		/// Removes the specified port for the current user
		/// </summary>
		/// <param name="portId">the port id to remove</param>
		/// <returns>success/failure</returns>
		public bool RemoveUserPort(string portId)
		{
			// Removes an existing port from the current user

			try
			{
				// check if the current user node exists
				if(m_userNodeList[m_indexOfUserNodes] == null)
					return false;

				// check if the node exists
				XmlNode xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Ports/Port[@id=\"" + portId + "\"]");
				if(xmlNode == null)
					return false;
				else
					xmlNode.ParentNode.RemoveChild(xmlNode);
				
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error removing port {0} from the current user: " + ex.Message, portId);
				return false;
			}
		}
		#endregion

		#region Users device code
		/// <summary>
		/// Gets the first device of the current user
		/// </summary>
		/// <returns></returns>
		public PolicySettingsDeviceEntry GetFirstUserDevice()
		{
			// Returns the current user devices node at the first position
			
			try
			{
				// check if devices need to be updated
				if(deviceListModified == true || lastDeviceUser != m_userNodeList[m_indexOfUserNodes].Attributes["name"].Value)
					UpdateDeviceList();

				// if there are no devices
				if(m_devicesList.Count < 1)
					return null;
									
				m_indexOfUserDeviceNodes = 0;
				return m_devicesList[0];
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error retreiving the first device of the current user: " + ex.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Gets the next device of the current user
		/// </summary>
		/// <returns></returns>
		public PolicySettingsDeviceEntry GetNextUserDevice() 
		{
			// Returns the next device node relative to the current position 

			try
			{
				// check if devices need to be updated
				if(deviceListModified == true || lastDeviceUser != m_userNodeList[m_indexOfUserNodes].Attributes["name"].Value)
					UpdateDeviceList();

				// The device cursor is advanced even past the end, and null is returned.
				if((++m_indexOfUserDeviceNodes) >= m_devicesList.Count)
					return null;
				else
					return m_devicesList[m_indexOfUserDeviceNodes];
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error getting the next device of the current user: " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Gets a specific device of the current user
		/// </summary>
		/// <param name="deviceIndex">the index of the device</param>
		/// <returns>device data</returns>
		public PolicySettingsDeviceEntry GetUserDevice(int deviceIndex)
		{
			// Returns the device node at the index specified
			
			try
			{
				// check if devices need to be updated
				if(deviceListModified == true || lastDeviceUser != m_userNodeList[m_indexOfUserNodes].Attributes["name"].Value)
					UpdateDeviceList();

				// Negative indexes are not rejected here. They throw in the list indexer, and the
				// method returns null.
				if(deviceIndex >= m_devicesList.Count)
					return null;
				
				m_indexOfUserDeviceNodes = deviceIndex;
				return m_devicesList[m_indexOfUserDeviceNodes];
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error moving to the device {0} of the current user: " + ex.Message, deviceIndex.ToString());
				return null;
			}
		}

		/// <summary>
		/// Determines whether the specified device for the current user exists
		/// </summary>
		/// <param name="vendorId"></param>
		/// <param name="originalId"></param>
		/// <returns>the device id</returns>
		public string DeviceExists(string vendorId, string originalId)
		{
			try
			{
				// check if the current user node exists
				if(m_userNodeList[m_indexOfUserNodes] == null)
					return "";

				// check if the node exists
				XmlNode xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Devices/Device[@vendorID=\"" + vendorId + "\"][@originalDeviceID=\"" + originalId + "\"]");
				if(xmlNode != null)
					return xmlNode.Attributes["id"].Value;
				else
					return "";
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error determining whether device exists: " + ex.Message);
				return "";
			}
		}

		/// <summary>
		/// Determines whether the specified device for the current user exists
		/// </summary>
		/// <param name="deviceId"></param>
		/// <returns>success/failure</returns>
		public bool DeviceExists(string deviceId)
		{
			try
			{
				// check if the current user node exists
				if(m_userNodeList[m_indexOfUserNodes] == null)
					return false;

				// check if the node exists
				XmlNode xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Devices/Device[@id=\"" + deviceId + "\"]");
				if(xmlNode != null)
					return true;
				else
					return false;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error determining whether device {0} exists: " + ex.Message, deviceId);
				return false;
			}
		}
		
		/// <summary>
		/// Adds a new device node for the current user
		/// </summary>
		/// <param name="device">the new device details</param>
		/// <returns>success/failure</returns>
		public bool AddNewUserDevice(PolicySettingsDeviceEntry device)
		{
			// Adds a new device node to the current user; fails if the device already exists

			try
			{
				// check if the current user node exists
				if(m_userNodeList[m_indexOfUserNodes] == null)
					return false;

				// check if the device already exists
				XmlNode xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Devices/Device[@id=\"" + device.DeviceId + "\"]");
				// Devices are unique per user by id. A second add with the same id returns false
				// and changes nothing.
				if(xmlNode != null)
					return false;

				// check if the "Devices" node exists
				xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Devices");
				if(xmlNode == null)
				{
					// does not exist, create it
					XmlElement devicesNode = m_xmlDoc.CreateElement("Devices");
					m_userNodeList[m_indexOfUserNodes].AppendChild(devicesNode);
				}
				
				// create new device
				XmlElement objNode = m_xmlDoc.CreateElement("Device");

				// set the id attribute
				XmlAttribute attrib = m_xmlDoc.CreateAttribute("id");
				attrib.Value = device.DeviceId;
				objNode.Attributes.Append(attrib);

				// set the priority attribute
				attrib = m_xmlDoc.CreateAttribute("priority");
				attrib.Value = device.Priority.ToString();
				objNode.Attributes.Append(attrib);

				// set the description attribute
				attrib = m_xmlDoc.CreateAttribute("description");
				attrib.Value = device.DeviceDescr;
				objNode.Attributes.Append(attrib);

				// set the vendorId attribute
				attrib = m_xmlDoc.CreateAttribute("vendorID");
				attrib.Value = device.VendorId;
				objNode.Attributes.Append(attrib);

				// set the originalDeviceId attribute
				attrib = m_xmlDoc.CreateAttribute("originalDeviceID");
				attrib.Value = device.OriginalDeviceId;
				objNode.Attributes.Append(attrib);
				
				// set the serial attribute
				attrib = m_xmlDoc.CreateAttribute("serial");
				attrib.Value = device.Serial;
				objNode.Attributes.Append(attrib);

				// set the hardwareID attribute
				attrib = m_xmlDoc.CreateAttribute("hardwareID");
				attrib.Value = device.HardwareId;
				objNode.Attributes.Append(attrib);

				// set the deviceCategory attribute
				attrib = m_xmlDoc.CreateAttribute("deviceCategory");
				attrib.Value = device.DeviceCategory.ToString();
				objNode.Attributes.Append(attrib);

				// set the readAccess attribute
				attrib = m_xmlDoc.CreateAttribute("readAccess");
				attrib.Value = device.ReadAccess.ToString();
				objNode.Attributes.Append(attrib);

				// set the writeAccess attribute
				attrib = m_xmlDoc.CreateAttribute("writeAccess");
				attrib.Value = device.WriteAccess.ToString();
				objNode.Attributes.Append(attrib);

				// devicePorts
				string[] ports = device.DevicePorts.Split(";".ToCharArray());
				foreach(string port in ports)
				{
					XmlElement portNode = m_xmlDoc.CreateElement("Port");
					portNode.InnerText = port;
					objNode.AppendChild(portNode);
				}

				// add device tag to the xml
				m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Devices").AppendChild(objNode);
				// Forces the next device query to rebuild the cached list, so the new device shows
				// up in it.
				deviceListModified = true;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error adding new device {0} to the current user " + ex.Message, device.DeviceId);
				return false;
			}
		}

		/// <summary>
		/// Updates the details about a specified user device
		/// </summary>
		/// <param name="device">the user device details</param>
		/// <returns>success/failure</returns>
		public bool UpdateUserDevice(PolicySettingsDeviceEntry device)
		{
			// Updates the priority and access rights of the device node

			try
			{
				// check if the current user node exists
				if(m_userNodeList[m_indexOfUserNodes] == null)
					return false;

				// check if the device exists
				XmlNode xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Devices/Device[@id=\"" + device.DeviceId + "\"]");
				if(xmlNode == null)
				{
					GFILog.LogError("Device {0} does not exist!", device.DeviceId);
					return false;
				}
				
				// Only priority and access rights are rewritten. Description, ids, category and
				// ports keep the values stored when the device was added. A Device element missing
				// one of these attributes throws, and the method returns false; attributes
				// assigned before the throw keep their new values.
				xmlNode.Attributes["priority"].Value = device.Priority.ToString();
				xmlNode.Attributes["readAccess"].Value = device.ReadAccess.ToString();
				xmlNode.Attributes["writeAccess"].Value = device.WriteAccess.ToString();

				deviceListModified = true;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error adding new device {0} to the current user " + ex.Message, device.DeviceId);
				return false;
			}
		}

		/// <summary>
		/// Removes the specified device for the current user
		/// </summary>
		/// <param name="deviceId">the device id</param>
		/// <returns>success/failure</returns>
		public bool RemoveUserDevice(string deviceId)
		{
			// Removes the device node

			try
			{
				// check if the current user node exists
				if(m_userNodeList[m_indexOfUserNodes] == null)
					return false;

				// check if the node exists
				XmlNode xmlNode = m_userNodeList[m_indexOfUserNodes].SelectSingleNode("Devices/Device[@id=\"" + deviceId + "\"]");
				if(xmlNode == null)
					return false;

				xmlNode.ParentNode.RemoveChild(xmlNode);

				deviceListModified = true;
				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error removing device {0} from the current user: " + ex.Message, deviceId);
				return false;
			}
		}
		#endregion

		#region Miscelleneous code
		/// <summary>
		/// Copies the policy setting of a source (template policy) to the policy guid 
		/// currently specified for the class.
		/// </summary>
		/// <param name="sourcePolicyGuid">the source policy from which to copy the settings</param>
		/// <returns>success/failure</returns>
		public bool CopyPolicySettings(string sourcePolicyGuid)
		{
			// Copies the entire policy node to the specified destination one

			try
			{
				// check if the source policy is provided
				if(sourcePolicyGuid == null || sourcePolicyGuid == "")
					return false;

				// A second document is used so the source file is read without touching this
				// policy's document until the copy succeeds. A missing or malformed source file
				// makes Load throw, and the catch returns false.
				XmlDocument xml = new XmlDocument();
				xml.XmlResolver = null;
				string tempGuid = sourcePolicyGuid.Replace("-", "");
				xml.Load(Config.PoliciesFolder + tempGuid + ".xml");
				
				// check if the xml is valid
				if(xml == null)
				{
					GFILog.LogError("Unable to open xml file {0}.", Config.PoliciesFolder + tempGuid + ".xml");
					return false;
				}

				// get source xml policy node
				XmlNode policyNode = xml.SelectSingleNode("ESECConfiguration/Policy");

				// take out all nodes from the destination xml and replace them with
				// the ones from the source
				XmlNode destPolicyNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Policy");
				// Swaps the whole Policy element for a deep copy imported from the source
				// document. ImportNode is needed because a node owned by another XmlDocument
				// cannot be inserted directly. Users, ports, categories and devices in this policy
				// are all discarded. If the source file has no Policy element, policyNode is null,
				// ImportNode throws, and the catch returns false.
				m_xmlDoc.SelectSingleNode("ESECConfiguration").ReplaceChild( m_xmlDoc.ImportNode(policyNode, true),destPolicyNode);

				// update the node guid for the copied node to the destination guid
				m_xmlDoc.SelectSingleNode("ESECConfiguration/Policy").Attributes["guid"].Value = m_policyGuid;

				return true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error copying policy settings: " + ex.Message);
				return false;
			}
		}
		#endregion

		#region Internal helper code
		/// <summary>
		/// Refreshes the device list from the xml file
		/// </summary>
		private void UpdateDeviceList()
		{
			// Updates list from xml file
			
			try
			{
				// clear existing list
				m_devicesList.Clear();

				// The list is per user. It is rebuilt whenever the current user's name differs
				// from lastDeviceUser, or after a device add, update or remove.
				XmlNodeList deviceNodes = m_userNodeList[m_indexOfUserNodes].SelectNodes("Devices/Device");
				foreach(XmlNode deviceNode in deviceNodes)
				{
					// create and add device entry
					PolicySettingsDeviceEntry newDevice = new PolicySettingsDeviceEntry();

					// set device details
					newDevice.DeviceId = deviceNode.Attributes["id"].Value;
					newDevice.DeviceDescr = deviceNode.Attributes["description"].Value;
					newDevice.VendorId = deviceNode.Attributes["vendorID"].Value;
					newDevice.OriginalDeviceId = deviceNode.Attributes["originalDeviceID"].Value;
					newDevice.Serial = deviceNode.Attributes["serial"].Value;
					newDevice.HardwareId = deviceNode.Attributes["hardwareID"].Value;
					newDevice.DeviceCategory = int.Parse(deviceNode.Attributes["deviceCategory"].Value);
					newDevice.Priority = int.Parse(deviceNode.Attributes["priority"].Value);
					newDevice.ReadAccess = int.Parse(deviceNode.Attributes["readAccess"].Value);
					newDevice.WriteAccess = int.Parse(deviceNode.Attributes["writeAccess"].Value);

					// device ports
					XmlNodeList portNodes = deviceNode.SelectNodes("Port");
					// Joins the Port children with ";" and no trailing separator. For example,
					// ports "1" and "3" give "1;3", and a device with no ports gives "".
					// AddNewUserDevice splits the string back on ";".
					string ports = "";
					int counter = 0;
					foreach(XmlNode portNode in portNodes)
					{
						counter++;
						ports += portNode.InnerText;

						// The separator is skipped after the last port, which is found by
						// comparing the running count with the total.
						if(portNodes.Count != counter)
							ports += ";";
					}
					newDevice.DevicePorts = ports;

					// add the device
					m_devicesList.Add(newDevice);
				}

                // Set only after every device node has parsed. If any attribute is missing or not
                // an integer, the catch skips this, the list stays partly filled, and the flag
                // stays set, so the next call rebuilds the list again.
                lastDeviceUser = m_userNodeList[m_indexOfUserNodes].Attributes["name"].Value;
                deviceListModified = false;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error updating list from xml: " + ex.Message);
			}
		}

		/// <summary>
		/// Determines whether the policy xml has been modified and loads it if it was.
		/// Call this function to update the in-memory xml file from the one on disk.
		/// </summary>
		public void Reload()
		{
			try
			{
				// check time stamp on the xml file
				FileInfo fi = new FileInfo(m_policyFile);

				// check whether the xml needs to be re-loaded or not
				if(m_lastRead < fi.LastWriteTime.ToOADate())
					LoadXml();

				// Set even when nothing was reloaded, so the next device query always rebuilds the
				// cached list for the current user.
				deviceListModified = true;
			}
			catch(Exception ex)
			{
				GFILog.LogError("Error refreshing Xml: " + ex.Message);
			}
		}

		/// <summary>
		/// Loads the policy xml, creating an empty policy if the file is not available.
		/// </summary>
		private void LoadXml()
		{
			try
			{
                // create an empty policy when the policy file is missing
                if(!File.Exists(m_policyFile))
                    m_xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
										"<ESECConfiguration Version=\"4.0\">\n" +
											"<Policy guid=\"" + m_policyGuid + "\"><LogonCredentials /><ControlledPorts /><ControlledDeviceCategories /><PowerUsers /><Users /><DeviceExceptions /><FileFilter /><FileUsers /><Logger /><Alerting /></Policy>\n" +
										"</ESECConfiguration>");
                else
                {
                    // Loaded into a fresh document and swapped in only when the file parsed, so a
                    // malformed or locked file leaves the current policy in place.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(m_policyFile);
                    m_xmlDoc = xmlDoc;
                }
				// Recorded even when an empty policy was built in memory instead of loaded, so a
				// file created later with a newer write time is picked up by Reload.
				m_lastRead = DateTime.Now.ToOADate();
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error loading xml file: " + ex.Message);
			}
		}
		#endregion

		public bool Save()
		{
			try
			{
				// Writes the in-memory document over the policy file, including an empty policy
				// created when no file existed. m_lastRead is not updated, so the next Reload
				// loads this file again.
				m_xmlDoc.Save(m_policyFile);
                return true;
			}
			catch(Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error saving xml: " + ex.Message);
                return false;
			}
		}




	}
	#endregion



}
