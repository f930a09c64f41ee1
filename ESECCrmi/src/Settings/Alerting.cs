/*
 * Edits the alerting configuration XML: properties of the AlertingOptions section, and Server
 * elements under its EmailServers child, each tagged with a numeric id. Load caches the section
 * node and reads the EmailServers nextid attribute into nextId. AddMailServer gives that id to a
 * new Server, advances the counter and writes it back to the attribute. Mail server reads and
 * writes go through mailSeverNodes and m_nIndexOfMailServer, which MailServersCount, the Move
 * methods and AddMailServer set, so one of these must run first. Changes stay in memory until Save
 * writes the file; Reload loads it again when the file is newer than the last load.
 */
using System;
using System.IO;
using System.Xml;

using GfiLogging;


namespace ESECCrmi.Settings
{
  public class Alerting
  {
    private double m_lastRead;
    private XmlDocument m_xmlDoc;
    /// <summary>
    /// The Configuration element whose Section is AlertingOptions; property paths are relative to
    /// it. It stays null until a load finds it.
    /// </summary>
    private XmlNode      rootNode;
    protected int        m_nIndexOfMailServer;
    protected XmlNodeList mailSeverNodes;
    /// <summary>
    /// Next id to hand out. It is read from the nextid attribute on load, and AddMailServer keeps
    /// the two equal.
    /// </summary>
    protected Int64 nextId;

    public Alerting()
    {
      try
      {
        m_xmlDoc = new XmlDocument();
        Load();
      }
      catch (Exception ex)
      {
        GFILog.LogEntry(GFILogType.Error, "Internal error occurred: " + ex.Message);
      }
    }

    /// <summary>
    /// Selects the Server elements again, refreshing mailSeverNodes for the cursor methods. A null
    /// rootNode throws, which is logged and gives 0.
    /// </summary>
    public int MailServersCount()
    {
      try
      {
        mailSeverNodes = rootNode.SelectNodes("EmailServers/Server");

        return mailSeverNodes.Count;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Internal error occurred: " + ex.Message);

        return 0;
      }
    }

    /// <summary>
    /// propertyName is an XPath relative to the section element. The matching node's InnerText is
    /// returned; a missing node or missing section gives an empty string.
    /// </summary>
    public string GetProperty(string propertyName)
    {
      try
      {
        if (rootNode == null)
          return "";

        XmlNode node = rootNode.SelectSingleNode(propertyName);

        if (node != null)
          return node.InnerText;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Internal error occurred: " + ex.Message);
      }

      return "";
    }

    /// <summary>
    /// An absent element is created as a direct child that holds an empty CDATA section, and the
    /// value is written into the element's first child. An existing element with no children
    /// throws, which is logged and returns false. Nothing is written to disk until Save.
    /// </summary>
    public bool SetProperty(string propertyName, string propertyValue)
    {
      try
      { 
        if (rootNode == null)
          return false;

        XmlNode node = rootNode.SelectSingleNode(propertyName);

        if (node == null)
        {
          node = m_xmlDoc.CreateElement(propertyName);
          XmlCDataSection cdDataSection = m_xmlDoc.CreateCDataSection("");

          node.AppendChild(cdDataSection);
          rootNode.AppendChild(node);
        }

        // Setting InnerText on the first child replaces its data, so a newly created element keeps
        // its value inside the CDATA section.
        node.ChildNodes[0].InnerText = propertyValue;

        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error setting node property: " + ex.Message);
        return false;
      }
    }

    /// <summary>
    /// For example, with nextid="5" the new Server gets id="5", nextId and the attribute become 6,
    /// and 5 is returned. Any exception is logged and gives -1.
    /// </summary>
    public Int64 AddMailServer()
    {
      try
      {
        XmlNode xn = m_xmlDoc.SelectSingleNode("ESECConfiguration/Configuration[@Section=\"AlertingOptions\"]/EmailServers");

        XmlNode xnChild = m_xmlDoc.CreateElement("Server");
        XmlAttribute xattrbID = m_xmlDoc.CreateAttribute("id");
        xattrbID.InnerText = System.Convert.ToString(nextId++);
        xnChild.Attributes.Append(xattrbID);

        xn.AppendChild(xnChild);
        xn.Attributes["nextid"].InnerText = System.Convert.ToString(nextId);

        // MailServersCount also selects the list again so it includes the new Server. Because the
        // Server was appended, it is last, and the cursor points at it.
        m_nIndexOfMailServer = MailServersCount() - 1;

        return (nextId - 1);
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error adding sub node: " + ex.Message);
        return -1;
      }
    }

    /// <summary>
    /// Removes the Server at the cursor from the document without moving the cursor. If no method
    /// has filled mailSeverNodes yet, the call throws, which is logged and returns false.
    /// </summary>
    public bool RemoveMailServer()
    {
      try
      {
        if (mailSeverNodes[m_nIndexOfMailServer] == null)
          return false;

        mailSeverNodes[m_nIndexOfMailServer].ParentNode.RemoveChild(mailSeverNodes[m_nIndexOfMailServer]);

        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error removing sub node: " + ex.Message);
        return false;
      }
    }

    //************************************************
    // MAILSERVER NODE MOVEMENT METHODS
    //************************************************

    public Int64 MoveFirstMailServer()
    {
      // Returns the first Server's id parsed as a 64-bit number. It returns -1 when there are no
      // servers or anything throws, such as a missing or non-numeric id.
      try
      {
        if (MailServersCount() < 1)
          return -1;

        m_nIndexOfMailServer = 0;

        return Convert.ToInt64(mailSeverNodes[m_nIndexOfMailServer].Attributes["id"].Value);
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to first mail server node: " + ex.Message);
        return -1;
      }
    }

    public Int64 MoveNextMailServer()
    {
      try
      {
        // Advance-then-check: with 2 servers, index 1 becomes 2 and -1 is returned, leaving the
        // cursor past the end.
        if (++m_nIndexOfMailServer >= MailServersCount())
          return -1;

        return Convert.ToInt64(mailSeverNodes[m_nIndexOfMailServer].Attributes["id"].Value);
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to next mail server node: " + ex.Message);
        return -1;
      }
    }

    public bool MoveToMailServer(long id)
    {
      try
      {
        // This is a linear search over each Server's id parsed as a number. A Server without a
        // parsable id throws, which ends the search with false and leaves the cursor unchanged.
        int nNodesCount = MailServersCount();
        for (int i = 0; i < nNodesCount; i++)
        {
          if (Convert.ToInt64(mailSeverNodes[i].Attributes["id"].Value) == id)
          {
            m_nIndexOfMailServer = i;
            return true;
          }
        }
        return false;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error moving to mail server {0}: " + ex.Message, id.ToString());
        return false;
      }
    }

    //************************************************

    public string GetMailServerProperty(string name)
    {
      // Reads a child of the current Server by XPath name. A cursor past the end yields null, and
      // the throw is logged and returns an empty string.
      try
      {
        XmlNode node = mailSeverNodes[m_nIndexOfMailServer].SelectSingleNode(name);

        if (node == null)
          return "";

        return node.InnerText;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error getting mail server property: " + ex.Message);
        return "";
      }
    }

    public void SetMailServerProperty(string name, string strValue)
    {
      // Follows the same create-with-empty-CDATA pattern as SetProperty, but under the current
      // Server. A cursor past the end returns without changing anything.
      try
      {
        if (mailSeverNodes[m_nIndexOfMailServer] == null)
          return;

        XmlNode node = mailSeverNodes[m_nIndexOfMailServer].SelectSingleNode(name);

        if (node == null)
        {
          node = m_xmlDoc.CreateElement(name);
          XmlCDataSection cdDataSection = m_xmlDoc.CreateCDataSection("");

          node.AppendChild(cdDataSection);
          mailSeverNodes[m_nIndexOfMailServer].AppendChild(node);
        }

        node.ChildNodes[0].InnerText = strValue;
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error setting mail server property: " + ex.Message);
      }
    }

    //************************************************
    // XML HANDLERS - LOAD, RELOAD, SAVE
    //************************************************

    public void Reload()
    {
      try
      {
        FileInfo fi = new FileInfo(Config.AlertingXml);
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
        m_xmlDoc.Load(Config.AlertingXml);
        m_lastRead = DateTime.Now.ToOADate();

        // If EmailServers or its nextid attribute is missing, the throw leaves nextId at its
        // earlier value, but the document and rootNode are already replaced.
        rootNode = m_xmlDoc.SelectSingleNode("ESECConfiguration/Configuration[@Section=\"AlertingOptions\"]");

        XmlNode xn = m_xmlDoc.SelectSingleNode("ESECConfiguration/Configuration[@Section=\"AlertingOptions\"]/EmailServers");
        XmlAttribute xattrbID = xn.Attributes["nextid"];
        nextId = Convert.ToInt64(xattrbID.InnerText);
      }
      catch (Exception ex)
      {
        GFILog.LogEntry(GFILogType.Error, "Internal error occurred: " + ex.Message);
      }
    }

    /// <summary>
    /// Writes the in-memory document over the alerting file. m_lastRead is not updated, so the next
    /// Reload sees the newer write time and loads the file again.
    /// </summary>
    public bool Save()
    {
      try
      {
        m_xmlDoc.Save(Config.AlertingXml);
        return true;
      }
      catch (Exception ex)
      {
        GFILog.LogEntry(GFILogType.Error, "Error saving xml: " + ex.Message);
        return false;
      }
    }
  }

}
