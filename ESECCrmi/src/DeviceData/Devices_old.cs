/*
 * Keeps a device and vendor configuration document in memory, loaded from Config.DevicesXml, and
 * offers lookups, edits and two cursors over it. Devices are read by id straight from the
 * document, or walked with GetFirstDevice and GetNextDevice over a cached list. UpdateList
 * rebuilds that list when the vendor filter changes or when InsertDevice, UpdateDevice or
 * RemoveDevice have set deviceListModified. Vendors are walked through vendorNodes, which
 * VendorCount re-selects, and m_indexOfVendorNodes, which GetVendorProperty and SetVendorProperty
 * read, so a Move call must come first. Edits stay in memory until Save writes the file, and
 * Reload loads the file again only when it was written after the last load. Most methods log
 * errors and return null, "", false, 0 or -1 instead of throwing.
 */
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.IO;
using System;
using GfiLogging;

namespace ESECCrmi.DeviceData
{
    /// <summary>
    /// Holds two independent cursors, m_deviceIndex over the cached device list and
    /// m_indexOfVendorNodes over the vendor nodes; moving one does not affect the other.
    /// </summary>
    internal class Devices_old
    {
        /// <summary>
        /// The one document that every lookup and edit acts on; the cursor methods hand out
        /// DeviceEntry objects built from its nodes, so changing such an entry does not change the
        /// document until it is passed to UpdateDevice.
        /// </summary>
        private XmlDocument m_xmlDoc;
        /// <summary>
        /// Cached device list for the first/next iteration; rebuilt from the document by UpdateList
        /// and filtered by vendor when one is given.
        /// </summary>
        private List<DeviceEntry> m_devicesList = new List<DeviceEntry>();
        /// <summary>
        /// Time of the last load as an OLE Automation date, compared in Reload with the file's last
        /// write time; it stays 0 if the constructor's load throws, so the first Reload after that
        /// loads the file.
        /// </summary>
        private double m_lastRead;
        /// <summary>
        /// Cursor into m_devicesList: 0 after GetFirstDevice, -1 right after a rebuild, and allowed
        /// to run past the end, where GetNextDevice returns null.
        /// </summary>
        private int m_deviceIndex;
        /// <summary>
        /// Vendor nodes from the last VendorCount call; null until VendorCount or a Move method has
        /// run, and indexed by m_indexOfVendorNodes in GetVendorProperty and SetVendorProperty.
        /// </summary>
        private XmlNodeList vendorNodes;
        private int m_indexOfVendorNodes;
        /// <summary>
        /// The vendor filter of the last rebuild, "" meaning all devices; the cursor methods
        /// compare it with the requested filter to decide whether the cached list still fits.
        /// </summary>
        private string lastVendorId = "";
        /// <summary>
        /// These two say which kind of list is cached: after a successful rebuild exactly one is
        /// true, and both start false, so the first GetFirstDevice or GetNextDevice call always
        /// rebuilds.
        /// </summary>
        private bool listUpdateAll;
        private bool listUpdateVendor;
        /// <summary>
        /// Set by device inserts, updates and removals so the next cursor call rebuilds; vendor
        /// edits do not set it.
        /// </summary>
        private bool deviceListModified;
        CultureInfo cultinf;
        
        /// <summary>
        /// Loads the file once; a failed load is only logged, so the object is still created and
        /// m_lastRead stays 0.
        /// </summary>
        public Devices_old()
        {
            try
            {
                m_xmlDoc = new XmlDocument();
                cultinf = new CultureInfo("en-US", false);

                m_deviceIndex = 0;
 
                // Load the Xml file
                m_xmlDoc.Load(Config.DevicesXml);
                // Taken after the load, so Reload counts only file writes made after this moment
                // as changes.
                m_lastRead = DateTime.Now.ToOADate();
            }
            catch (Exception ex)
            {
                GFILog.LogError("Internal error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Re-selects the vendor nodes on each call and stores them in vendorNodes, which keeps the
        /// vendor cursor in step with vendors inserted or deleted since; returns 0 on error.
        /// </summary>
        public int VendorCount()
        {
            try
            {
                // Select all vendors
                vendorNodes = m_xmlDoc.SelectNodes("ESECConfiguration/Vendors/Vendor");
                return vendorNodes.Count;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error determining vendor count: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Rebuilds the list from the in-memory document, so unsaved edits are listed too. A null
        /// or empty vendorId takes all devices.
        /// </summary>
        private void UpdateList(string vendorId)
        {
            try
            {
                // A failure partway through leaves the list holding only the devices read before
                // the failing node, with the flags unchanged.
                m_devicesList.Clear();
                // Before the first entry, so GetNextDevice after a rebuild gives entry 0.
                m_deviceIndex = -1;

                XmlNodeList nodes = m_xmlDoc.SelectNodes("ESECConfiguration/Devices/Device");

                foreach (XmlNode node in nodes)
                {
                    // An empty filter short-circuits before the vendorID attribute is read, so
                    // unfiltered rebuilds never compare vendors; a filter keeps only exact,
                    // case-sensitive matches.
                    if (vendorId == null
                        || vendorId == ""
                        || vendorId == node.Attributes["vendorID"].Value)
                    {
                        DeviceEntry device = new DeviceEntry();

                        // Get device attributes
                        device.DeviceId = node.Attributes["id"].Value;
                        device.DeviceDescr = node.Attributes["description"].Value;
                        device.VendorId = node.Attributes["vendorID"].Value;
                        device.OriginalDeviceId = node.Attributes["originalDeviceID"].Value;
                        device.Serial = node.Attributes["serial"].Value;
                        device.HardwareId = node.Attributes["hardwareID"].Value;
                        // Int32.Parse uses the current culture; a missing or non-numeric
                        // deviceCategory throws and ends the rebuild in the catch below.
                        device.DeviceCategory = Int32.Parse(node.Attributes["deviceCategory"].Value);
                        
                        // Get the device port(s)
                        XmlNodeList portNodes = node.SelectNodes("Port");
                        // Joins the Port texts with ";" and no trailing separator, because index
                        // equals Count only on the last port: ports COM1 and COM2 give
                        // "COM1;COM2", one port gives "COM1", none gives "".
                        string ports = "";
                        int index = 0;
                        foreach (XmlNode portNode in portNodes)
                        {
                            index++;

                            ports += portNode.InnerText;
                            if (portNodes.Count != index)
                            {
                                ports += ";";
                            }
                        }

                        device.DevicePorts = ports;

                        m_devicesList.Add(device);
                    }
                }

                if(vendorId != null && vendorId != "")
                {
                    listUpdateAll = false;
                    listUpdateVendor = true;
                }
                else
                {
                    listUpdateVendor = false;
                    listUpdateAll = true;
                }

                // Clears the flag set by insert, update and remove, because the list now matches
                // the document.
                deviceListModified = false;

                // Null is stored as "" to match the cursor methods, which turn a null filter into
                // "" before comparing it with lastVendorId.
                if (vendorId == null)
                {
                    lastVendorId = "";
                }
                else 
                {
                    lastVendorId = vendorId;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error updating list from xml: " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds only when the cached list does not fit the request: a full list is reused for
        /// "" or null, a vendor list only for the same vendor, and any device edit forces a
        /// rebuild. For example, GetFirstDevice("A") followed by GetFirstDevice("B") rebuilds,
        /// since lastVendorId "A" differs from "B".
        /// </summary>
        public DeviceEntry GetFirstDevice(string vendorId)
        {
            try
            {
                if (vendorId == null)
                {
                    vendorId = "";
                }

                if(vendorId == "")
                {
                    if (listUpdateAll == false || deviceListModified == true)
                    {
                        UpdateList("");
                    }
                }
                else
                {
                    if (listUpdateVendor == false || deviceListModified == true || vendorId != lastVendorId)
                    {
                        UpdateList(vendorId);
                    }
                }

                // Set after any rebuild, which had moved the cursor to -1, so the next
                // GetNextDevice continues with entry 1; an empty list returns null with the cursor
                // at 0.
                m_deviceIndex = 0;
                if (m_devicesList.Count > 0)
                {
                    return m_devicesList[0];
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error getting first device: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Advances the cursor. A changed filter or an edit rebuilds the list and restarts the
        /// cursor, so the call then returns the first entry.
        /// </summary>
        public DeviceEntry GetNextDevice(string vendorId)
        {
            try
            {
                if (vendorId == null)
                {
                    vendorId = "";
                }

                if(vendorId == "")
                {
                    if(listUpdateAll == false || deviceListModified == true)
                    {
                        UpdateList("");
                    }
                }
                else
                {
                    if (listUpdateVendor == false || deviceListModified == true || vendorId != lastVendorId)
                    {
                        UpdateList(vendorId);
                    }
                }

                // Moves before reading: from 0 after GetFirstDevice to 1, or from -1 after a
                // rebuild to 0. Past the end the index keeps growing and each call returns null
                // until GetFirstDevice resets it.
                m_deviceIndex++;
                if (m_deviceIndex < m_devicesList.Count)
                {
                    return m_devicesList[m_deviceIndex];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error getting next device: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads straight from the document rather than the cached list, so it sees edits at once
        /// and returns a new DeviceEntry on each call. An unknown id gives a null node, whose
        /// attribute access throws, so the catch returns null.
        /// </summary>
        public DeviceEntry GetDevice(string deviceId)
        {
            try
            {
                // Select device node matching id attribute and fetch properties
                XmlNode node = m_xmlDoc.SelectSingleNode("/ESECConfiguration/Devices/Device[@id=\"" + deviceId + "\"]");

                DeviceEntry device = new DeviceEntry();
                device.DeviceId = node.Attributes["id"].Value;
                device.DeviceDescr = node.Attributes["description"].Value;
                device.VendorId = node.Attributes["vendorID"].Value;
                device.OriginalDeviceId = node.Attributes["originalDeviceID"].Value;
                device.Serial = node.Attributes["serial"].Value;
                device.HardwareId = node.Attributes["hardwareID"].Value;
                device.DeviceCategory = Int32.Parse(node.Attributes["deviceCategory"].Value);

                // Get the device port(s)
                XmlNodeList portNodes = node.SelectNodes("Port");
                // Same join as in UpdateList: Port texts separated by ";" with none after the
                // last.
                string ports = "";
                int index = 0;
                foreach (XmlNode portNode in portNodes)
                {
                    index++;

                    ports += portNode.InnerText;
                    if (portNodes.Count != index)
                    {
                        ports += ";";
                    }
                }

                device.DevicePorts = ports;

                return device;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error getting device {0}: " + ex.Message, deviceId);
                return null;
            }
        }
        /// <summary>
        /// Returns the id of the first device with this vendor and original id, plus this serial
        /// when serial is non-empty; an empty serial matches a device whatever its serial. "" is
        /// returned both for no match and for an error.
        /// </summary>
        public string DeviceExists(string vendorId, string originalId, string serial)
        {
            XmlNode node;
            try
            {
                if (serial != "")
                {
                    node = m_xmlDoc.SelectSingleNode("ESECConfiguration/Devices/Device[@vendorID=\"" + vendorId + "\"][@originalDeviceID=\"" + originalId + "\"][@serial=\"" + serial + "\"]");
                }
                else
                {
                    node = m_xmlDoc.SelectSingleNode("ESECConfiguration/Devices/Device[@vendorID=\"" + vendorId + "\"][@originalDeviceID=\"" + originalId + "\"]");
                }

                if (node != null)
                {
                    // Return the id attribute of the matching device node
                    return node.Attributes["id"].Value;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error determining whether device exists: " + ex.Message);
                return "";
            }

        }

        /// <summary>
        /// Checks the document, not the cached list, so a device inserted but not yet saved already
        /// counts as existing.
        /// </summary>
        public bool DeviceExists(string deviceId)
        {
            try
            {
                // Select device node matching id attribute
                XmlNode node = m_xmlDoc.SelectSingleNode("ESECConfiguration/Devices/Device[@id=\"" + deviceId + "\"]");
                if (node != null)
                {
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error determining whether device {0} exists: " + ex.Message, deviceId);
                return false;
            }
        }

        /// <summary>
        /// Builds the whole Device element before appending it, so a failure while setting
        /// attributes or splitting ports leaves the document unchanged. Returns 1 on success and -1
        /// on error; a device whose id is already present is appended as a second element.
        /// </summary>
        public int InsertDevice(DeviceEntry device)
        {
            try
            {
                // Select devices node
                XmlNode node = m_xmlDoc.SelectSingleNode("ESECConfiguration/Devices");

                // Create device element
                XmlElement element = m_xmlDoc.CreateElement("Device");

                // Set complete type device properties
                XmlAttribute attr = m_xmlDoc.CreateAttribute("id");
                attr.Value = device.DeviceId;
                element.Attributes.Append(attr);

                attr = m_xmlDoc.CreateAttribute("description");
                attr.Value = device.DeviceDescr;
                element.Attributes.Append(attr);

                attr = m_xmlDoc.CreateAttribute("vendorID");
                attr.Value = device.VendorId;
                element.Attributes.Append(attr);

                attr = m_xmlDoc.CreateAttribute("originalDeviceID");
                attr.Value = device.OriginalDeviceId;
                element.Attributes.Append(attr);

                attr = m_xmlDoc.CreateAttribute("serial");
                attr.Value = device.Serial;
                element.Attributes.Append(attr);

                attr = m_xmlDoc.CreateAttribute("hardwareID");
                attr.Value = device.HardwareId;
                element.Attributes.Append(attr);

                attr = m_xmlDoc.CreateAttribute("deviceCategory");
                // Int32.ToString uses the current culture, as Int32.Parse does when UpdateList and
                // GetDevice read the value back.
                attr.Value = device.DeviceCategory.ToString();
                element.Attributes.Append(attr);

                // Create a port for each device port
                string[] ports = device.DevicePorts.Split(";".ToCharArray());
                foreach (string port in ports)
                {
                    XmlElement portnode = m_xmlDoc.CreateElement("Port");
                    portnode.InnerText = port;
                    element.AppendChild(portnode);
                }

                // Append device to node
                node.AppendChild(element);

                // Makes the next first/next call rebuild the list from the document, which then
                // holds this insert.
                deviceListModified = true;

                return 1;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error inserting device {0}: " + ex.Message, device.DeviceId);
                return -1;
            }
        }

        /// <summary>
        /// Finds the device by its id and rewrites the other attributes and all Port elements from
        /// the entry; the id itself is not changed. Returns false when no device has that id or an
        /// error occurs.
        /// </summary>
        public bool UpdateDevice(DeviceEntry device)
        {
            try
            {
                XmlNode node = m_xmlDoc.SelectSingleNode("ESECConfiguration/Devices/Device[@id=\"" + device.DeviceId + "\"]");

                if (node == null)
                {
                    GFILog.LogEntry(GFILogType.Error, "Unable to find device {0}.", device.DeviceId);
                    return false;
                }

                //Update values
                node.Attributes["description"].Value = device.DeviceDescr;
                node.Attributes["vendorID"].Value = device.VendorId;
                node.Attributes["originalDeviceID"].Value = device.OriginalDeviceId;
                node.Attributes["serial"].Value = device.Serial;
                node.Attributes["hardwareID"].Value = device.HardwareId;
                node.Attributes["deviceCategory"].Value = device.DeviceCategory.ToString();
                node.Attributes["originalDeviceID"].Value = device.OriginalDeviceId;

                // Remove any existing port nodes for this device. Count reads the whole selection
                // first, so removing nodes does not cut the walk short.
                XmlNodeList portnodes = node.SelectNodes("Port");
                for (int i = 0; i < portnodes.Count; i++)
                {
                    portnodes[i].ParentNode.RemoveChild(portnodes[i]);
                }

                // Create port node for each port
                string[] ports = device.DevicePorts.Split(";".ToCharArray());
                foreach (string port in ports)
                {
                    XmlElement portnode = m_xmlDoc.CreateElement("Port");
                    portnode.InnerText = port;
                    node.AppendChild(portnode);
                }

                // Forces the next cursor call to rebuild, since the cached entry for this device
                // still holds the old values.
                deviceListModified = true;

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error updating device {0}: " + ex.Message, device.DeviceId);
                return false;
            }
        }

        /// <summary>
        /// Returns 1 when removed and 0 on failure, including an unknown id, whose null node makes
        /// the ParentNode access throw.
        /// </summary>
        public int RemoveDevice(string deviceId)
        {
            try
            {
                XmlNode node = m_xmlDoc.SelectSingleNode("/ESECConfiguration/Devices/Device[@id=\"" + deviceId + "\"]");
                node.ParentNode.RemoveChild(node);

                deviceListModified = true;

                return 1;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error removing device {0}: " + ex.Message, deviceId);
                return 0;
            }
        }

        /// <summary>
        /// Calls VendorCount to refresh vendorNodes, then puts the cursor on the first vendor; with
        /// no vendors it returns false and leaves the cursor where it was.
        /// </summary>
        public bool MoveFirstVendor()
        {
            try
            {
                if (VendorCount() < 1)
                {
                    return false;
                }
                m_indexOfVendorNodes = 0;
                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error selecting the first vendor: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Advances and then checks against a freshly counted vendor list. With two vendors,
        /// MoveFirstVendor sets 0, the next call gives 1 and true, the one after gives 2 and false,
        /// and later calls keep moving past the end.
        /// </summary>
        public bool MoveNextVendor()
        {
            try
            {
                m_indexOfVendorNodes++;
                if (m_indexOfVendorNodes >= VendorCount())
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error selecting the next vendor: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Scans in document order and takes the first vendor with an exactly equal id; VendorCount
        /// runs on each loop test, which also keeps vendorNodes filled for the index. When nothing
        /// matches, the cursor is unchanged and the result is false.
        /// </summary>
        public bool MoveToVendor(string vendorId)
        {
            try
            {
                for (int i = 0; i < VendorCount(); i++)
                {
                    if (vendorNodes[i].Attributes["id"].Value == vendorId)
                    {
                        m_indexOfVendorNodes = i;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error selecting the vendor {0}: " + ex.Message, vendorId);
                return false;
            }
        }

        /// <summary>
        /// Reads an attribute of the current vendor; an absent attribute gives "", and so does an
        /// error, such as calling this before VendorCount or a Move method has filled vendorNodes.
        /// </summary>
        public string GetVendorProperty(string propertyName)
        {
            try
            {
                XmlAttribute attribute = vendorNodes[m_indexOfVendorNodes].Attributes[propertyName];
                if (attribute == null)
                {
                    return "";
                }
                return attribute.Value;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error getting the vendor property {0}: " + ex.Message, propertyName);
                return "";
            }
        }

        /// <summary>
        /// Writes into the vendor node itself, so the change is part of the document and reaches
        /// the file on the next Save; an absent attribute is created first.
        /// </summary>
        public void SetVendorProperty(string propertyName, string propertyValue)
        {
            try
            {
                XmlAttribute attribute = vendorNodes[m_indexOfVendorNodes].Attributes[propertyName];
                if (attribute == null)
                {
                    attribute = m_xmlDoc.CreateAttribute(propertyName);
                    vendorNodes[m_indexOfVendorNodes].Attributes.Append(attribute);
                }
                attribute.Value = propertyValue;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error setting the vendor property {0}: " + ex.Message, propertyName);
            }
        }

        /// <summary>
        /// Appends a Vendor element carrying only an id; vendorNodes is not touched here, but the
        /// next Move call re-selects and sees it. An existing vendor with the same id is not
        /// checked.
        /// </summary>
        public bool InsertVendor(string vendorId)
        {
            try
            {
                XmlElement newVendor = m_xmlDoc.CreateElement("Vendor");
                XmlAttribute idAttribute = m_xmlDoc.CreateAttribute("id");
                idAttribute.Value = vendorId;
                newVendor.Attributes.Append(idAttribute);
                m_xmlDoc.SelectSingleNode("ESECConfiguration/Vendors").AppendChild(newVendor);

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error inserting vendor {0}: " + ex.Message, vendorId);
                return false;
            }
        }

        public bool VendorExists(string vendorId)
        {
            try
            {
                // Select Vendor node matching id attribute
                XmlNode node = m_xmlDoc.SelectSingleNode("ESECConfiguration/Vendors/Vendor[@id=\"" + vendorId + "\"]");
                if (node == null)
                {
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error determining whether vendor {0} exists: " + ex.Message, vendorId);
                return false;
            }
        }

        /// <summary>
        /// Removes the first Vendor with this id; devices whose vendorID names it remain, and an
        /// unknown id throws on the null node and returns false.
        /// </summary>
        public bool DeleteVendor(string vendorId)
        {
            try
            {
                XmlNode node = m_xmlDoc.SelectSingleNode("ESECConfiguration/Vendors/Vendor[@id=\"" + vendorId + "\"]");
                node.ParentNode.RemoveChild(node);

                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Error ddeleting vendor {0}: " + ex.Message, vendorId);
                return false;
            }
        }

        /// <summary>
        /// Reloads only when the file's last write time is later than m_lastRead. Loading replaces
        /// the whole document, so edits not yet saved are dropped, and the list is rebuilt for
        /// vendorId, which also clears deviceListModified.
        /// </summary>
        public void Reload(string vendorId)
        {
            try
            {
                // Reload data from xml file only if changed
                FileInfo fi = new FileInfo(Config.DevicesXml);
                if (m_lastRead < fi.LastWriteTime.ToOADate())
                {
                    m_xmlDoc.Load(Config.DevicesXml);
                    m_lastRead = DateTime.Now.ToOADate();
                    UpdateList(vendorId);
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Error refreshing Xml: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the whole document to the same path; m_lastRead is left as it was, so the file's
        /// new write time is later and the next Reload loads the file just saved.
        /// </summary>
        public void Save()
        {
            try
            {
                // Write xml
                m_xmlDoc.Save(Config.DevicesXml);
            }
            catch (Exception ex)
            {
                GFILog.LogEntry(GFILogType.Error, "Unable to save Xml file: " + ex.Message);
            }
        }
    }
}
