using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using GfiLogging;

namespace ESECCrmi.DeviceData
{
	/// <summary>
	/// Catalogue of vendors and devices loaded from Config.DevicesXml. Callers move cursors
	/// (vendorIndex, deviceIndex) with the GetFirst, GetNext and Get methods, then edit or delete
	/// the entry at the cursor. activeDevices is the device view chosen by SelectVendor.
	/// </summary>
	public class Devices
	{
		/// <summary>
		/// Sentinel vendor id. Selecting or searching for it matches entries whose VendorId is the
		/// empty string, so devices without a vendor can be listed like any vendor's.
		/// </summary>
		private const string emptyVendorsStr = "guid_73cc6e01752c45af95ee345025ffc484";
		/// <summary>
		/// Collection of EsecConfig.DeviceAndVendor objects
		/// </summary>
		private DeviceAndVendorEntries devicesAndVendors;
		private List<DeviceEntry> devices;
		/// <summary>
		/// With no vendor selected this is the same list object as devices. Otherwise it is a new
		/// list from FindAll holding the same entries, so field edits reach devices but adds and
		/// removes do not until it is rebuilt.
		/// </summary>
		private List<DeviceEntry> activeDevices;
		private List<VendorEntry> vendors;
		private object listLockObject;
		/// <summary>
		/// get the string that represents all devices belonging to the empty vendor id
		/// </summary>
		public string GetEmptyVendorsStr {
            get {return emptyVendorsStr;}
		}
		/// <summary>
		/// OLE Automation date of the last load. Reload compares it with the file's write time.
		/// </summary>
		private double m_lastRead;
		private string activeVendor;
		private int vendorIndex;
		private int deviceIndex;
		/// <summary>
		/// List.Find predicates take one argument, so the search values are passed in these fields.
		/// They are set and read only under predicateLockObj.
		/// </summary>
		private string searchVendorId;
		private string searchDeviceId;
		private string searchOriginalDeviceId;
		private string lastVendorSelection;
		/// <summary>
		/// Set by every edit and reload. The next device read then rebuilds activeDevices through
		/// SelectVendor(lastVendorSelection), which also resets deviceIndex to 0.
		/// </summary>
		private bool listsModified;
		private object predicateLockObj;
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the Devices class
		/// </summary>
		public Devices()
		{
			try 
			{
				listLockObject = new object();
				m_lastRead = 0;
				activeVendor = "";
				vendorIndex = 0;
				deviceIndex = 0;
				searchVendorId = "";
				lastVendorSelection = "";
				listsModified = false;
				predicateLockObj = new object();
				// DeSerialize returns null rather than throwing on a bad or missing file. The
				// lists then stay null, and every later call fails inside its own try, logs, and
				// returns null or false.
				devicesAndVendors = LoadXml();
				if (devicesAndVendors != null)
				{
					devices = devicesAndVendors.DeviceEntries;
					activeDevices = devices;
					vendors = devicesAndVendors.VendorEntries;
				}
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Error in Devices constructor: " + ex.Message);
			}
		}
		#endregion
		#region Vendor methods
		/// <summary>
		/// moves the vendors list index to the first vendor in the list and returns it
		/// </summary>
		/// <returns>the vendor at the current index</returns>
		public VendorEntry GetFirstVendor() 
		{
			try
			{
				// An empty list returns null and leaves the cursor unchanged.
				if (vendors.Count == 0) {return null;}
				vendorIndex = 0;
				return vendors[0];
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error getting the first vendor: {0}", ex.Message);
				return null;
			}
		}
		/// <summary>
		/// moves the vendors list index to the next vendor in the list and returns it
		/// </summary>
		/// <returns>the vendor at the current index</returns>
		public VendorEntry GetNextVendor() 
		{
			try
			{
				// The cursor is incremented even past the end. After the first null, every call
				// returns null until GetFirstVendor resets it.
				if(++vendorIndex >= vendors.Count) {return null;} 
				return vendors[vendorIndex];
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error getting the next vendor: {0}", ex.Message);
				return null;
			}
		}
		/// <summary>
		/// Findes the vendors and sets the vendorIndex to the index for the vendor. The vendor is then returned.
		/// </summary>
		/// <param name="vendorId"></param>
		/// <returns>the vendor at the current index</returns>
		public VendorEntry GetVendor(string vendorId)
		{
			try
			{
                lock (predicateLockObj)
                {
                    searchVendorId = vendorId;

                    // This local shadows the field. The field is set only on a hit, so a miss
                    // leaves the cursor where it was.
                    int vendorIndex = vendors.FindIndex(FindVendorIdPredicate);
                    if (vendorIndex == -1) { return null; }

                    this.vendorIndex = vendorIndex;

                    return vendors[this.vendorIndex];
                }
			}
			catch (Exception ex)
			{
				GFILog.LogError("Unable to determine whether vendor with id {0} exists: {1}", vendorId, ex.Message);
				return null;
			}
		}
		/// <summary>
		/// updates the vendor at the current index
		/// </summary>
		/// <param name="vendor">data to update with</param>
		/// <returns>true if succesfull, else false</returns>
		public bool UpdateCurrentVendor(VendorEntry vendor) 
		{
			try
			{
				// Only the name is copied, so the entry at the cursor keeps its id.
				vendors[vendorIndex].VendorName = vendor.VendorName;
				listsModified = true;
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error updating vendor {0}: {1}", vendor.VendorId, ex.Message);
				return false;
			}
		}
		/// <summary>
		/// adds a new vendor and increases the number of vendors by 1
		/// </summary>
		/// <param name="vendor">the new vendor</param>
		/// <returns>true if succesfull, else false</returns>
		public bool AddNewVendor(VendorEntry vendor) 
		{
			try
			{
				vendors.Add(vendor);
				listsModified = true;
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error adding new vendor: {0}", ex.Message);
				return false;
			}
		}
		/// <summary>
		/// deletes the vendor with the supplied id and decreases the number of vendors by 1
		/// </summary>
		/// <param name="vendorId">the vendor id</param>
		/// <returns>true if successfull, else false</returns>
		public bool DeleteVendor(string vendorId) 
		{
			try
			{
				// The lookup also moves vendorIndex to the entry being removed.
				VendorEntry tempVendor = GetVendor(vendorId);
				if (tempVendor != null)
				{
					vendors.Remove(tempVendor);
					listsModified = true;
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error deleting vendor with id {0}: {1}", vendorId, ex.Message);
				return false;
			}
		}
		/// <summary>
		/// selects the vendor and filters the devices belonging to it
		/// </summary>
		public bool SelectVendor(string vendorId) 
		{
			try
			{
				// Selecting the same vendor with no pending edits skips the rebuild, so
				// deviceIndex is kept.
				if (activeVendor != vendorId || listsModified)
                {
                    lock (predicateLockObj)
                    {
                        activeVendor = vendorId;
	    				// An empty id means no filter: activeDevices becomes devices itself.
	    				if (activeVendor != "")
		    			{
				    		activeDevices = devices.FindAll(FindDevicesFromVendorPredicate);
			    		}
				    	else
					    {
						    activeDevices = devices;
    					}
	    				deviceIndex = 0;
		    			lastVendorSelection = vendorId;
			    		listsModified = false;
                    }
				}
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Unable to select vendor {0}: {1}", vendorId, ex.Message);
				return false;
			}
		}

		public bool HasDevices(string vendorId)
		{
		    try
		    {
		        // The predicate reads activeVendor, so the id is swapped in and restored inside
		        // the lock. The active selection is the same afterwards.
		        string currentVendor = activeVendor;
                lock (predicateLockObj)
                {
                    activeVendor = vendorId;
                    DeviceEntry tempDevice = devices.Find(FindDevicesFromVendorPredicate);
                    activeVendor = currentVendor;
                    return tempDevice == null ? false : true;
                }
		    }
		    catch (Exception ex)
		    {
                GFILog.LogError("Error determining whether current vendor has any devices: {0}", ex.Message);
                return false;
		    }
		}
		#endregion Vendor methods
		#region Device methods
		/// <summary>
		/// moves the devices list index to the first device in the list and returns it
		/// </summary>
		/// <returns>the device at the current index</returns>
		public DeviceEntry GetFirstDevice()
		{
			try
			{
				if (listsModified) {SelectVendor(lastVendorSelection);}
				if (activeDevices.Count > 0)
				{
					deviceIndex = 0;
					return activeDevices[0];
				}
				return null;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Unable to get first device belonging to vendor {0}: {1}.", activeVendor, ex.Message);
				return null;
			}
		}
		/// <summary>
		/// moves the devices list index to the next device in the list and returns it
		/// </summary>
		/// <returns>the device at the current index</returns>
		public DeviceEntry GetNextDevice() 
		{
			try
			{
				if (listsModified) {SelectVendor(lastVendorSelection);}
				// As with vendors, the cursor runs past the end and stays there until
				// GetFirstDevice.
				if(++deviceIndex >= activeDevices.Count) {return null;} 
				return activeDevices[deviceIndex];
			}
			catch (Exception ex)
			{
				GFILog.LogError("Unable to get first device belonging to vendor {0}: {1}.", activeVendor, ex.Message);
				return null;
			}
		}
		/// <summary>
		/// Findes the device and sets the deviceIndex to the index for the device. The device is then returned.
		/// </summary>
		/// <param name="deviceId"></param>
		/// <returns>the device at the current index</returns>
		public DeviceEntry GetDevice(string deviceId)
		{
			try
			{
				if (listsModified) {SelectVendor(lastVendorSelection);}
                lock (predicateLockObj)
                {
                    searchDeviceId = deviceId;
                    int deviceIndex = activeDevices.FindIndex(FindDevicePredicate);
                    if (deviceIndex == -1) { return null; }

                    this.deviceIndex = deviceIndex;

                    return activeDevices[this.deviceIndex];
                }
			}
			catch (Exception ex)
			{
				GFILog.LogError("Unable to get device with id {0} belonging to vendor {1}: {2}.", deviceId, activeVendor, ex.Message);
				return null;
			}
		}
		/// <summary>
		/// Findes the device using the original device id and sets the deviceIndex to the index for the device. The device is then returned.
		/// </summary>
		/// <param name="originalId"></param>
		/// <returns>the device at the current index</returns>
		public DeviceEntry GetDeviceOriginal(string originalId)
		{
			try
			{
				if (listsModified) {SelectVendor(lastVendorSelection);}
                lock (predicateLockObj)
                {
                    searchOriginalDeviceId = originalId;

                    int deviceIndex = activeDevices.FindIndex(FindDeviceOriginalPredicate);
                    if (deviceIndex == -1) { return null; }

                    this.deviceIndex = deviceIndex;

                    return activeDevices[this.deviceIndex];
                }
			}
			catch (Exception ex)
			{
				GFILog.LogError("Unable to get device with original device id {0} belonging to vendor {1}: {2}.", originalId, activeVendor, ex.Message);
				return null;
			}
		}

		/// <summary>
		/// updates the device at the current index
		/// </summary>
		/// <param name="device">data to update with</param>
		/// <returns>true if succesfull, else false</returns>
		public bool UpdateCurrentDevice(DeviceEntry device) 
		{
			try
			{
				// Every field except DeviceId is copied, so the entry keeps its identity.
				activeDevices[deviceIndex].DeviceCategory = device.DeviceCategory;
				activeDevices[deviceIndex].DeviceDescr = device.DeviceDescr;
				activeDevices[deviceIndex].DevicePorts = device.DevicePorts;
				activeDevices[deviceIndex].HardwareId = device.HardwareId;
				activeDevices[deviceIndex].OriginalDeviceId = device.OriginalDeviceId;
				activeDevices[deviceIndex].Serial = device.Serial;
				activeDevices[deviceIndex].VendorId = device.VendorId;
				listsModified = true;
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error updating device {0}: {1}", device.DeviceId, ex.Message);
				return false;
			}
		}
		/// <summary>
		/// adds a new device to the device list and increases the number of devices by 1
		/// </summary>
		/// <param name="device">the new device</param>
		/// <returns>true if succesfull, else false</returns>
		public bool AddNewDevice(DeviceEntry device) 
		{
			try
			{
				// Goes into the full list only. It shows in activeDevices after the rebuild that
				// listsModified triggers.
				devices.Add(device);
				listsModified = true;
				return true;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error adding new vendor: {0}", ex.Message);
				return false;
			}
		}
		/// <summary>
		/// deletes the device with the supplied id and decreases the number of devices by 1
		/// </summary>
		/// <param name="deviceId">the device id</param>
		/// <returns>true if successfull, else false</returns>
		public bool DeleteDevice(string deviceId) 
		{
			try
			{
				// The search runs in the active view, so a device outside the selected vendor is
				// not found and false is returned.
				DeviceEntry tempDevice = GetDevice(deviceId);
				if (tempDevice != null)
				{
					devices.Remove(tempDevice);
					listsModified = true;
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error deleting device with id {0}: {1}", deviceId, ex.Message);
				return false;
			}
		}
		#endregion
		#region Predicate Methods
		private bool FindDevicesFromVendorPredicate(DeviceEntry device)
		{
			// Matches on the same vendor id, on no filter (empty activeVendor), or on the sentinel
			// with an empty VendorId.
			if (device.VendorId == activeVendor || 
				activeVendor == ""              ||
				(device.VendorId == "" && activeVendor == emptyVendorsStr))
			{
				return true;
			}
			return false;
		}
		private bool FindDevicePredicate(DeviceEntry device)
		{
			if (device.DeviceId == searchDeviceId)
			{
				return true;
			}
			return false;
		}
		private bool FindDeviceOriginalPredicate(DeviceEntry device)
		{
			if (device.OriginalDeviceId == searchOriginalDeviceId)
			{
				return true;
			}
			return false;
		}
        private bool FindVendorIdPredicate(VendorEntry vendor)
        {
            // The sentinel also finds a vendor entry whose id is empty.
            if (vendor.VendorId == searchVendorId ||
                (vendor.VendorId == "" && searchVendorId == emptyVendorsStr))
            {
                return true;
            }
	    	return false;
        }
		#endregion Predicate Methods
		#region XML file handling methods
		/// <summary>
		/// reloads the Xml file in case the file has been modified
		/// </summary>
		public void Reload() 
		{
			try
			{
				FileInfo fileInfo = new FileInfo(Config.DevicesXml);
				// Loads only when the file was written after the last load. Both values are local
				// times in OLE Automation days.
				if (m_lastRead < fileInfo.LastWriteTime.ToOADate())
				{
					// Deserialised outside the lock, so the lock is held only while the lists are
					// swapped. A null result keeps the previous root object and lists, but the
					// cursors are still reset.
					DeviceAndVendorEntries temp = LoadXml();
                    lock (listLockObject)
                    {
                        if (temp != null)
                        {
                            devicesAndVendors = temp;
                            devices = devicesAndVendors.DeviceEntries;
                            activeDevices = devices;
                            vendors = devicesAndVendors.VendorEntries;
                            // The next device read filters the new list by the selected vendor.
                            listsModified = true;
                        }
                    }
					// The cursors indexed the old lists, so they restart at 0.
					vendorIndex = 0;
					deviceIndex = 0;
				}
			}
			catch (Exception ex)
			{
				GFILog.LogError("Error refreshing Xml: " + ex.Message);
				Exception ex1 = new Exception("Error refreshing Xml.", ex);
				throw ex1;
			}
		}
		/// <summary>
		/// De-serializes the xml file into memory
		/// </summary>
		/// <returns>the DeviceAndVendorEntries</returns>
		private DeviceAndVendorEntries LoadXml()
		{
			try
			{
				Serializer serializer = new Serializer();
				DeviceAndVendorEntries devVendEntries = (DeviceAndVendorEntries)serializer.DeSerialize(typeof(DeviceAndVendorEntries), Config.DevicesXml);
				m_lastRead = DateTime.Now.ToOADate();
				return devVendEntries;
			}
			catch (Exception ex)
			{
				GFILog.LogEntry(GFILogType.Error, "Unable to de-serialize xml file into DeviceAndVendorEntries: " + ex.Message);
				Exception ex1 = new Exception("Error de-serializing xml", ex);
				throw ex1; 
			}
		}

		/// <summary>
		/// Saves any changes made to vendors- or devices list back to the xml file
		/// </summary>
		public void Save() 
		{
			try
			{
				Serializer serializer = new Serializer();
                DeviceAndVendorEntries saveList;
                
                lock (listLockObject)
                {
                    // The current lists are written back into the root object before it is
                    // serialised.
                    devicesAndVendors.DeviceEntries = devices;
                    devicesAndVendors.VendorEntries = vendors;
                    saveList = devicesAndVendors;
                }
				// Written to a side file first. The live file is replaced only when Serialize
				// reports 1, so a failed write leaves the previous file untouched.
				int returnValue = serializer.Serialize(saveList, Config.DevicesXml + "_temp");
				if (returnValue == 1)
				{
					if (File.Exists(Config.DevicesXml))
					{
						File.Delete(Config.DevicesXml);
					}
					File.Move(Config.DevicesXml + "_temp", Config.DevicesXml);
				}
				else
				{
					throw new Exception("Unable to write " + Config.DevicesXml + "_temp");
				}
			}
			catch (Exception ex)
			{
				// Thrown on, as Reload does, so the caller knows the changes were not saved.
				GFILog.LogEntry(GFILogType.Error, "Error while saving xml: " + ex.Message);
				Exception ex1 = new Exception("Error saving Xml.", ex);
				throw ex1;
			}
		}
		#endregion
	}
}
