/*
 * Keeps the licensing XML file in memory and reads or writes the LicenseKey element under the
 * Licensing configuration section. The constructor loads the file once. Reload loads it again only
 * when the file was written after the last successful load. SetLicenseKey writes the whole
 * document back to the same path. Load failures are only logged, so a later GetLicenseKey may find
 * no node and return an empty string.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using GfiLogging;


namespace ESECCrmi
{
  public class Licensing
  {
    private XmlDocument m_xmlDoc;
    /// <summary>
    /// Local time of the last successful load as an OLE Automation date; Reload compares it with
    /// the file's last write time.
    /// </summary>
    private double m_lastRead;

    //************************************************
    // constructor
    //************************************************

    public Licensing()
    {
      try
      {
        m_xmlDoc = new XmlDocument();
        LoadXml();

      }
      catch (Exception ex)
      {
        GFILog.LogEntry(GFILogType.Error, "Internal error occurred: " + ex.Message);
      }
    }
    //************************************************

    public string GetLicenseKey()
    {
      try
      {
        XmlNode node = m_xmlDoc.SelectSingleNode("ESECConfiguration/Settings/Configuration[@section=\"Licensing\"]/LicenseKey");

        if (node != null)
          return node.InnerText;

        return "";
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error getting license key: " + ex.Message);
        return "";
      }
    }

    /// <summary>
    /// Returns 1 after the key is changed and the file saved, 0 when the LicenseKey element is
    /// absent (nothing is created or saved), and -1 when anything throws, including the save.
    /// </summary>
    public int SetLicenseKey(string licenseKey)
    {
      try
      {
        XmlNode node = m_xmlDoc.SelectSingleNode("ESECConfiguration/Settings/Configuration[@section=\"Licensing\"]/LicenseKey");

        if (node != null)
        {
          node.InnerText = licenseKey;
          m_xmlDoc.Save(Config.LicensingXml);
          return 1;
        }

        return 0;
      }
      catch (Exception ex)
      {
        GFILog.LogEntry(GFILogType.Error, "Error setting license key: " + ex.Message);
        return -1;
      }
    }

    //************************************************
    // XML HANDLERS - LOAD, RELOAD
    //************************************************

    public void Reload()
    {
      try
      {
        FileInfo fi = new FileInfo(Config.LicensingXml);
        // For example, a last read of 45000.5 and a write time of 45000.6 trigger a full reload;
        // an equal or older write time does nothing.
        if (m_lastRead < fi.LastWriteTime.ToOADate())
          LoadXml();
      }
      catch (Exception ex)
      {
        GFILog.LogError("Error refreshing Xml: " + ex.Message);
      }
    }

    private void LoadXml()
    {
      try
      {
        m_xmlDoc.Load(Config.LicensingXml);
        // The timestamp is set only after Load succeeds, so a failed load leaves m_lastRead
        // unchanged and the next Reload tries again.
        m_lastRead = DateTime.Now.ToOADate();
      }
      catch (Exception ex)
      {
        GFILog.LogError("Unable to load Xml file: " + ex.Message);
      }
    }
  }
}
