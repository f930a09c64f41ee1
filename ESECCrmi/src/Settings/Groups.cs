/*
 * Edits the groups XML file, which holds Group elements under ESECConfiguration/Groups. Each group
 * has a name, a generated id, a lowercase nameString copy of the name, and User children
 * identified by an id attribute. Two cursors select the current group and user: an index into
 * m_groupNodeList and an index into m_usersInGroupsNodeList. The Move methods, AddGroup and
 * AddUser refresh the lists and set these indexes, so group and user edits act on whatever the
 * last of them chose. GroupExists, RemoveUserFromAllGroups and GetGroupsForUser query the whole
 * document instead. Edits stay in memory until Save; Reload swaps in a freshly loaded document
 * when the file is newer.
 */
using System;
using System.Xml;
using System.IO;

using GfiLogging;

namespace ESECCrmi.Settings
{
  public class Groups
  {
    private double m_lastRead;
    private XmlDocument m_xmlDoc;
    /// <summary>
    /// Current group position. It is 0 by default and one past the end after MoveNextGroup runs off
    /// the list.
    /// </summary>
    protected int m_indexOfGroupNodes;
    protected XmlNodeList m_groupNodeList;
    /// <summary>
    /// Current user position within the current group's User list.
    /// </summary>
    protected int m_indexOfUserNodesIngroups;
    protected XmlNodeList m_usersInGroupsNodeList;
    private System.Globalization.CultureInfo cultinf;

    //************************************************
    // constructor
    //************************************************

    public Groups()
    {
      try
      {
        m_xmlDoc = new XmlDocument();
        Load();
        cultinf = new System.Globalization.CultureInfo("en-US");
      }
      catch (Exception ex)
      {
        GFILog.LogEntry(GFILogType.Error, "Internal error occurred: " + ex.Message);
      }
    }
    //************************************************
    // Groups
    //************************************************

    public int GroupNodesCount()
    {
      // Selects every Group again and refreshes m_groupNodeList. Most group methods call this
      // first, so the list follows the current document, including after Reload.
      try
      {
        m_groupNodeList = m_xmlDoc.SelectNodes("ESECConfiguration/Groups/Group");
        return m_groupNodeList.Count;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error getting group nodes count: " + ex.Message);
        return 0;
      }
    }

    /// <summary>
    /// Returns -1 until a group count has filled m_groupNodeList. Otherwise it selects the current
    /// group's User children again; for example, 3 User elements give 3. A group index past the end
    /// throws, which also gives -1.
    /// </summary>
    public int UserNodesCount()
    {
      try
      {
        if (m_groupNodeList == null)
          return -1;

        m_usersInGroupsNodeList = m_groupNodeList[m_indexOfGroupNodes].SelectNodes("User");
        return m_usersInGroupsNodeList.Count;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Unable to get user nodes count: " + ex.Message);
        return -1;
      }
    }

    public bool MoveFirstGroup()
    {
      try
      {
        if (GroupNodesCount() >= 1)
        {
          m_indexOfGroupNodes = 0;
          return true;
        }

        return false;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error selecting the first group: " + ex.Message);
        return false;
      }
    }

    public bool MoveNextGroup()
    {
      try
      {
        // Advance-then-check: with 4 groups, index 3 becomes 4 and false is returned, leaving the
        // cursor past the end for later group reads.
        if (++m_indexOfGroupNodes >= GroupNodesCount())
          return false;

        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error selecting the next group: " + ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Compares exactly and case-sensitively with the name attribute when groupNameUsed is true,
    /// otherwise with id. The first match wins. A Group missing the compared attribute throws,
    /// ending the search with false.
    /// </summary>
    public bool MoveToGroup(string group, bool groupNameUsed)
    {
      try
      {
        int nNodesCount = GroupNodesCount();
        for (int i = 0; i < nNodesCount; i++)
        {
          if (groupNameUsed)
          {
            if (m_groupNodeList[i].Attributes["name"].Value == group)
            {
              m_indexOfGroupNodes = i;
              return true;
            }
          }
          else
            if (m_groupNodeList[i].Attributes["id"].Value == group)
            {
              m_indexOfGroupNodes = i;
              return true;
            }
        }
        return false;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error selecting the group {0}: " + ex.Message, group);
        return false;
      }
    }

    public void SetGroupProperty(string propertyName, string propertyValue)
    {
      try
      {
        // Guards against a cursor left past the end by MoveNextGroup. GroupNodesCount also
        // refreshes the list indexed below.
        if (m_indexOfGroupNodes >= GroupNodesCount())
          return;

        if (m_groupNodeList[m_indexOfGroupNodes] == null)
          return;

        // A null propertyName replaces the group element's whole content with the text, which also
        // removes its User children. Otherwise the named attribute is created if absent and then
        // set.
        if (propertyName == null)
          m_groupNodeList[m_indexOfGroupNodes].InnerText = propertyValue;
        else
        {
          XmlAttribute a = m_groupNodeList[m_indexOfGroupNodes].Attributes[propertyName];
          if (a == null)
          {
            a = m_xmlDoc.CreateAttribute(propertyName);
            m_groupNodeList[m_indexOfGroupNodes].Attributes.Append(a);
          }
          a.Value = propertyValue;

          // Setting name also updates nameString to the lowercase value, so GroupExists keeps
          // matching. For example, "Sales" stores nameString "sales".
          if (propertyName == "name")
          {
            a = m_groupNodeList[m_indexOfGroupNodes].Attributes["nameString"];
            if (a == null)
            {
              a = m_xmlDoc.CreateAttribute("nameString");
              m_groupNodeList[m_indexOfGroupNodes].Attributes.Append(a);
            }
            a.Value = propertyValue.ToLower();
          }
        }
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error setting group property {0}: " + ex.Message, propertyName);
      }
    }

    /// <summary>
    /// A null propertyName returns the group's whole text content; otherwise the attribute's value
    /// is returned. A missing attribute or a cursor past the end gives an empty string.
    /// </summary>
    public string GetGroupProperty(string propertyName)
    {
      try
      {
        if (m_indexOfGroupNodes >= GroupNodesCount())
          return "";

        XmlNode attrNode;

        if (propertyName == null)
          attrNode = m_groupNodeList[m_indexOfGroupNodes];
        else
          if (m_groupNodeList[m_indexOfGroupNodes] == null)
            return "";
          else
            attrNode = m_groupNodeList[m_indexOfGroupNodes].Attributes[propertyName];

        if (attrNode == null)
          return "";

        return attrNode.InnerText;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error gettung group property {0} : " + ex.Message, propertyName);
        return "";
      }
    }

    /// <summary>
    /// Returns the id of the first matching group, or an empty string. A name lookup lowercases the
    /// input and matches nameString, so "SALES" finds a group named "Sales". An id lookup matches
    /// exactly. An input containing a double quote breaks the quoted XPath literal; the throw is
    /// logged and gives an empty string.
    /// </summary>
    public string GroupExists(string group, bool groupNameUsed)
    {
      try
      {
        XmlNode attrNode;

        if (groupNameUsed)
          attrNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Groups/Group[@nameString=\"" + group.ToLower() + "\"]");
        else
          attrNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Groups/Group[@id=\"" + group + "\"]");

        if (attrNode != null)
          return attrNode.Attributes["id"].Value;

        return "";
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error determining whether group {0} exists: " + ex.Message, group);
        return "";
      }
    }

    /// <summary>
    /// Appends a new Group with the given name, an id from Utils.GenerateGUID, and the lowercase
    /// name as nameString. A name that already exists is added again as a separate Group.
    /// </summary>
    public bool AddGroup(string groupName)
    {
      try
      {
        Utils u = new Utils();

        //Create group element
        XmlElement groupNode = m_xmlDoc.CreateElement("Group");

        //Create group name attribute and add to group element
        XmlAttribute groupName_attr = m_xmlDoc.CreateAttribute("name");
        groupName_attr.Value = groupName;
        groupNode.Attributes.Append(groupName_attr);

        //Create group id attribute and add to group element
        XmlAttribute groupId_attr = m_xmlDoc.CreateAttribute("id");
        groupId_attr.Value = u.GenerateGUID();
        groupNode.Attributes.Append(groupId_attr);

        //Create group name string attribute and add to group element
        XmlAttribute groupNameString_attr = m_xmlDoc.CreateAttribute("nameString");
        groupNameString_attr.Value = groupName.ToLower();
        groupNode.Attributes.Append(groupNameString_attr);

        //Get Groups element
        XmlNode groupsNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Groups");
        //Append group element to Groups element
        groupsNode.AppendChild(groupNode);
        // AppendChild puts the new Group after the existing ones, so the last index selects it as
        // the current group.
        m_indexOfGroupNodes = GroupNodesCount() - 1;

        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error adding new group: " + ex.Message);
        return false;
      }
    }

    /// <summary>
    /// A name lookup compares the name attribute exactly, not the lowercase nameString used by
    /// GroupExists. Only the first match is removed, and the group cursor is not moved.
    /// </summary>
    public bool RemoveGroup(string group, bool groupNameUsed)
    {
      try
      {
        XmlNode groupNode;
        if (groupNameUsed)
          groupNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Groups/Group[@name=\"" + group + "\"]");
        else
          groupNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Groups/Group[@id=\"" + group + "\"]");

        if (groupNode == null)
          return false;

        groupNode.ParentNode.RemoveChild(groupNode);
        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Unable to remove group {0}: " + ex.Message, group);
        return false;
      }
    }

    //************************************************
    // Users
    //************************************************

    public bool MoveFirstUser()
    {
      try
      {
        // Works within the group chosen by the group cursor. UserNodesCount refreshes the user
        // list for that group, and its -1 (no group list yet) counts as no users.
        if (UserNodesCount() >= 1)
        {
          m_indexOfUserNodesIngroups = 0;
          return true;
        }

        return false;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to the first user: " + ex.Message);
        return false;
      }
    }

    public bool MoveNextUser()
    {
      try
      {
        // Advance-then-check, bounded by the user count of the current group.
        if (++m_indexOfUserNodesIngroups >= UserNodesCount())
        {
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to the next user: " + ex.Message);
        return false;
      }
    }

    public bool UserExists(string userId)
    {
      try
      {
        // Searches only the current group for a User whose id matches exactly.
        XmlNode node = m_groupNodeList[m_indexOfGroupNodes].SelectSingleNode("User[@id=\"" + userId + "\"]");

        if (node != null)
          return true;

        return false;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error determining whether user {0} exists in current group: " + ex.Message, userId);
        return false;
      }
    }

    public string GetUserId()
    {
      try
      {
        // A cursor past the end, a missing id, or no user list yet all give an empty string; the
        // last of these throws first and is logged.
        if (m_usersInGroupsNodeList[m_indexOfUserNodesIngroups] == null)
          return "";

        if (m_usersInGroupsNodeList[m_indexOfUserNodesIngroups].Attributes["id"] != null)
          return m_usersInGroupsNodeList[m_indexOfUserNodesIngroups].Attributes["id"].Value;

        return "";
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error getting the user id: " + ex.Message);
        return "";
      }
    }

    public bool AddUser(string userId)
    {
      try
      {
        // An id already in the current group is refused with false. Otherwise the User is
        // appended, and the user cursor moves to it as the last User.
        if (UserExists(userId))
          return false;

        XmlElement userNode = m_xmlDoc.CreateElement("User");

        XmlAttribute userId_attr = m_xmlDoc.CreateAttribute("id");
        userId_attr.Value = userId;
        userNode.Attributes.Append(userId_attr);

        m_groupNodeList[m_indexOfGroupNodes].AppendChild(userNode);
        m_indexOfUserNodesIngroups = UserNodesCount() - 1;
        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error adding user {0} to current group: " + ex.Message, userId);
        return false;
      }
    }

    public bool RemoveUser(string userId)
    {
      try
      {
        // Removes the first User with that id from the current group only; the user cursor stays
        // where it is.
        XmlNode userNode = m_groupNodeList[m_indexOfGroupNodes].SelectSingleNode("User[@id=\"" + userId + "\"]");
        if (userNode == null)
          return false;

        userNode.ParentNode.RemoveChild(userNode);
        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error removing user {0} from the current group: " + ex.Message, userId);
        return false;
      }
    }

    public bool RemoveAllUsers()
    {
      try
      {
        // Counts the User children and removes them one by one; other child nodes of the group
        // stay.
        int nGroupNodes = UserNodesCount();

        for (int i = 0; i < nGroupNodes; i++)
        {

          // The first User each time because removing a node shifts the rest forward.
          XmlNode node = m_groupNodeList[m_indexOfGroupNodes].SelectSingleNode("User");
          if (node != null)
            node.ParentNode.RemoveChild(node);
        }

        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error removing all users from the current group: " + ex.Message);
        return false;
      }
    }

    public bool RemoveUserFromAllGroups(string userId)
    {
      try
      {
        // Matches Users with this id in every group.
        XmlNodeList userNodeList = m_xmlDoc.SelectNodes("ESECConfiguration/Groups/Group/User[@id=\"" + userId + "\"]");
        if (userNodeList == null)
          return false;

        // Count reads the whole list before the first removal, so removing cannot end the walk early.
        for (int i = 0; i < userNodeList.Count; i++)
          userNodeList[i].ParentNode.RemoveChild(userNodeList[i]);

        // Returns true even when no User matched, because an empty list runs the loop zero times.
        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error removing user {0} from all the groups: " + ex.Message, userId);
        return false;
      }
    }

    public string[] GetGroupsForUser(string userId)
    {
      try
      {
        string[] groupIds;
        // Gives one slot per matching User, in document order, holding the id of the User's parent
        // group.
        XmlNodeList userNodeList = m_xmlDoc.SelectNodes("ESECConfiguration/Groups/Group/User[@id=\"" + userId + "\"]");
        if (userNodeList == null)
          return null;

        groupIds = new string[userNodeList.Count];
        int i = 0;
        foreach (XmlNode userNode in userNodeList)
        {
          // A parent without an id leaves its slot null so the positions still line up. For
          // example, memberships in A, an unnamed group and B give [A, null, B]. No match gives an
          // empty array, and an exception gives null.
          if (userNode.ParentNode.Attributes["id"] == null)
          {
            GFILog.LogEntry(GFILogType.Error, "Found group with no group id!");
            i++;
            continue;
          }
          groupIds[i] = userNode.ParentNode.Attributes["id"].Value;
          i++;
        }

        return groupIds;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Unable to determine groups to which the user belongs to: " + ex.Message);
        return null;
      }
    }

    //************************************************
    // XML HANDLERS - LOAD, RELOAD, SAVE
    //************************************************

    public void Reload()
    {
      try
      {
        FileInfo fi = new FileInfo(Config.GroupsXml);
        if (m_lastRead < fi.LastWriteTime.ToOADate())
          Load();
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error refreshing Xml: " + ex.Message);
      }
    }

    private void Load()
    {
      try
      {
        // Loads into a new document and swaps it in only on success, so a failed load keeps the
        // previous document. The node lists still point into the old document until a count or
        // Move method selects them again.
        XmlDocument doc = new XmlDocument();
        doc.Load(Config.GroupsXml);
        m_xmlDoc = doc;
        m_lastRead = DateTime.Now.ToOADate();
      }
      catch (Exception ex)
      {
        GFILog.LogEntry(GFILogType.Error, "Internal error occurred: " + ex.Message);
      }
    }

    public bool Save()
    {
      try
      {
        // m_lastRead is not changed here, so a later Reload sees the newer write time and loads
        // the file just saved.
        m_xmlDoc.Save(Config.GroupsXml);
        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogEntry(GFILogType.Error, "Internal error occurred: " + ex.Message);
        return false;
      }
    }
  }
}
